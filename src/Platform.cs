using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class Platform
{
    public static bool HasTouchInput = false;

    public static bool IsDesktopPlatform()
    {
        #if UNITY_STANDALONE_WIN
        return true;
        #elif UNITY_STANDALONE_OSX
        return true;
        #elif UNITY_STANDALONE_LINUX
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsWebPlatform()
    {
        #if UNITY_WEBGL
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsMobilePlatform()
    {
        #if UNITY_IOS
        return true;
        #elif UNITY_ANDROID
        return true;
        #else
        return false;
        #endif
    }

    public static bool IsAndroidPlatform()
    {
        #if UNITY_ANDROID
        return true;
        #else
        return false;
        #endif
    }

    public static QualityLevel DefaultQuality()
    {
        int memory = SystemInfo.systemMemorySize;
        int graphicsMemory = SystemInfo.graphicsMemorySize;
        int processors = SystemInfo.processorCount;
        int frequency = SystemInfo.processorFrequency;

        int score = 0;

        if (memory < 2048)
        {
            score += 1;
        }
        else
        {
            score += 2;
        }

        if (graphicsMemory < 512)
        {
            score += 1;
        }
        else
        {
            score += 2;
        }

        if (processors < 4)
        {
            score += 1;
        }
        else
        {
            score += 2;
        }

        if (frequency < 2000)
        {
            score += 1;
        }
        else
        {
            score += 2;
        }

        Debug.Log(String.Format("SCORE={0} [{1} {2} {3} {4}]", score, memory, graphicsMemory, processors, frequency));

        if (score <= 6)
        {
            return QualityLevel.Medium;
        }
        else
        {
            return QualityLevel.High;
        }
    }

    public static bool CanQuit()
    {
        return true;
    }

    public static void Quit()
    {
        Application.Quit();
    }

    public static void SetFullScreen(bool fullscreen)
    {
        if (fullscreen)
        {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
        else
        {
            Screen.fullScreen = false;
        }
    }

    public static void SetAchievements(AchievementDefinition[] definitions)
    {
        if (_Achievements != null)
        {
            return;
        }

        if (definitions.Length != 16) // Length of AchievementType enum
        {
            Debug.LogWarning("Mismatch between achievement count and enum");
        }

        _Achievements = new Achievement[definitions.Length];

        for (int i = 0; i < definitions.Length; i++)
        {
            _Achievements[i] = new Achievement((AchievementType)i, i.ToString("D2"), definitions[i]);
        }
    }

    public static void ClearHandlers()
    {
        _AuthenticationHandler = null;
        _AchievementHandler = null;
    }

    public static void SetAuthenticationHandler(IAuthenticationHandler handler)
    {
        _AuthenticationHandler = handler;
    }

    public static void SetAchievementHandler(IAchievementHandler handler)
    {
        _AchievementHandler = handler;
    }

    public static Achievement[] AchievementsCopy()
    {
        var copy = new Achievement[_Achievements.Length];
        Array.Copy(_Achievements, copy, _Achievements.Length);
        return copy;
    }

    public static Account CurrentAccount()
    {
        return _Account;
    }

    public static AuthenticationResult Authenticate()
    {
        return AuthenticateLocal();
    }

    public static void SetDisplayName(string name)
    {
        _Account.SetName(name);

        if (_AuthenticationHandler != null)
        {
            _AuthenticationHandler.AuthenticationCompleted(_Account);
        }
    }

    public static void ResetAchievements()
    {
        for (int i = 0; i < _Achievements.Length; i++)
        {
            _Achievements[i].Reset(_Account.Type, true);
        }
    }

    public static void ReportAchievement(AchievementType type)
    {
        var achievement = _Achievements[(int)type];

        if (achievement.SetProgress(_Account.Type, 100, true))
        {
            if (_AchievementHandler != null && _Account.Type != AccountType.PlayStore)
            {
                _AchievementHandler.AchievementCompleted(achievement);
            }
        }
    }

    public static void ReportAchievementIncrement(AchievementType type, int increment)
    {
        var achievement = _Achievements[(int)type];

        if (achievement.IncrementProgress(_Account.Type, increment, true))
        {
            if (_AchievementHandler != null && _Account.Type != AccountType.PlayStore)
            {
                _AchievementHandler.AchievementCompleted(achievement);
            }
        }
    }

    public static void ReportScore(int prev, int cur)
    {
        if (prev < 100 && cur >= 100) 
        {
            ReportAchievement(AchievementType.Score100);
        }

        if (prev < 200 && cur >= 200) 
        {
            ReportAchievement(AchievementType.Score200);
        }

        if (prev < 500 && cur >= 500) 
        {
            ReportAchievement(AchievementType.Score500);
        }
    }

    public static void ReportGame(int nut_count, int parachute_count, bool custom_theme, HighScore score, bool share_scores)
    {
        ReportAchievementIncrement(AchievementType.Slinger, nut_count);
        ReportAchievementIncrement(AchievementType.Nutty, nut_count);

        if (custom_theme)
        {
            ReportAchievement(AchievementType.Stylist);
        }

        ReportAchievementIncrement(AchievementType.SharpShooter, parachute_count);
        ReportAchievementIncrement(AchievementType.AntiAir, parachute_count);

        ReportAchievement(AchievementType.ThatsNuts);

        if (share_scores)
        {
            if (_Account.Type == AccountType.PlayStore)
            {
                Social.ReportScore(score.score, "ANDROID_LEADERBOARD_ID", CallbackLeaderboard);
            }
            else if (_Account.Type == AccountType.GameCenter)
            {
                Social.ReportScore(score.score, "IOS_LEADERBOARD_ID", CallbackLeaderboard);
            }
        }
    }

    public static DateTime ConvertTime(DateTime utc_time)
    {
        if (!_HasTimeDelta)
        {
            if (IsMobilePlatform())
            {
                _TimeDelta = new TimeSpan(0);
            }
            else
            {
                _TimeDelta = DateTime.Now - DateTime.UtcNow;
            }

            _HasTimeDelta = true;
        }

        return utc_time + _TimeDelta;
    }

    public static DateTime ConvertTimestamp(int time_stamp)
    {
        return ConvertTime(DateTimeOffset.FromUnixTimeSeconds(time_stamp).UtcDateTime);
    }

    private static void OnAuthenticate(bool success)
    {
        Debug.Log("Authentication for social user result = <" + success.ToString() + ">");

        if (success)
        {
            _Account.SetUser(Social.localUser);
            Social.LoadAchievements(OnLoadAchievements);

            if (_AuthenticationHandler != null)
            {
                _AuthenticationHandler.AuthenticationCompleted(_Account);
            }
        }
        else
        {
            Debug.Log("Failed to authenticate, switching to local user");
            _Account = null;
            AuthenticateLocal();
        }
    }

    private static void OnLoadAchievements(IAchievement[] achievements)
    {
        float start_time = Time.realtimeSinceStartup;

        for (int i = 0; i < achievements.Length; i++)
        {
            var achievement = achievements[i];
            bool found = false;

            for (int j = 0; j < _Achievements.Length; j++)
            {
                if (_Achievements[j].MatchesID(achievement.id))
                {
                    _Achievements[j].LoadSocial(_Account.Type, achievement);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Debug.LogWarning("No achievement <" + achievement.id + "> in list.");
            }
        }

        float elapsed_time = Time.realtimeSinceStartup - start_time;

        Debug.Log("Loaded Achievements in " + elapsed_time.ToString() + " seconds");
    }

    private static void CallbackLeaderboard(bool success)
    {
        Debug.Log("Updated platform leaderboard with result  = <" + success.ToString() + ">");
    }

    private static AuthenticationResult AuthenticateLocal()
    {
        if (_Account == null)
        {
            _Account = new Account(AccountType.Local);
        }

        if (_AuthenticationHandler != null)
        {
            _AuthenticationHandler.AuthenticationCompleted(_Account);
        }

        for (int i = 0; i < _Achievements.Length; i++)
        {
            _Achievements[i].LoadLocal();
        }
    
        var result = AuthenticationResult.Complete;

        if (!_Account.HasName)
        {
            result = AuthenticationResult.Name;
        }
        else if (!Settings.Instance.ShareScoresConsent)
        {
            result = AuthenticationResult.ScoreSharing;
        }

        Debug.Log("Authentication for local user result = <true>");

        return result;
    }

    private static AuthenticationResult AuthenticatePlayGames()
    {
        if (_Account == null)
        {
            _Account = new Account(AccountType.PlayStore);
        }

        Debug.LogWarning("Attempted Play Games auth on non-Android device");

        if (!Settings.Instance.ShareScoresConsent)
        {
            return AuthenticationResult.ScoreSharing;
        }
        else
        {
            return AuthenticationResult.Complete;
        }
    }

    private static AuthenticationResult AuthenticateGameCenter()
    {
        if (_Account == null)
        {
            _Account = new Account(AccountType.GameCenter);
        }

        if (!_Account.Authenticated)
        {
            Debug.Log("Attempting authentication with Game Center user");
            Social.localUser.Authenticate(OnAuthenticate);
        }
        else
        {
            if (_AuthenticationHandler != null)
            {
                _AuthenticationHandler.AuthenticationCompleted(_Account);
            }
        }

        if (!Settings.Instance.ShareScoresConsent)
        {
            return AuthenticationResult.ScoreSharing;
        }
        else
        {
            return AuthenticationResult.Complete;
        }
    }

    static Achievement[] _Achievements;

    static IAchievementHandler _AchievementHandler;
    static IAuthenticationHandler _AuthenticationHandler;

    static Account _Account;
    static TimeSpan _TimeDelta;
    static bool _HasTimeDelta;
}

public enum AuthenticationResult
{
    Complete,
    Name,
    ScoreSharing
}

public interface IAuthenticationHandler
{
    void AuthenticationCompleted(Account account);
}

public interface IAchievementHandler
{
    void AchievementCompleted(Achievement achievement);
}
