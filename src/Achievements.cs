/*
 * Keeps the player's account and the progress of each achievement. Progress is stored in
 * PlayerPrefs for a local account, or sent through Unity's Social API for Play Store and Game
 * Center accounts. An Account starts either as a local account, whose name is read from
 * PlayerPrefs, or as an unauthenticated platform account that SetUser later fills with the
 * platform user's name and a prefixed ID. Each Achievement is built from an AchievementDefinition
 * and tracks integer progress out of its increments, along with a percentage. SetProgress,
 * IncrementProgress and Reset change that progress and, when asked to report, write it to the
 * store chosen by the AccountType passed in; LoadLocal and LoadSocial restore saved progress and
 * the last update time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.Analytics;

// Custom Accounts

public class Account
{
    private string _id;
    private string _name;
    private AccountType _type;
    /// <summary>
    /// True once a name was found in PlayerPrefs, set through SetName, or taken from an
    /// authenticated platform user; an unset local name still reads as the default.
    /// </summary>
    private bool _hasName;
    private bool _canEdit;
    private bool _authenticated;
    private bool _underage;

    public string ID => _id;
    public string Name => _name;
    public AccountType Type => _type;
    public bool Editable => _canEdit;
    public bool HasName => _hasName;
    public bool Authenticated => _authenticated;

    static string _NameKey = "localName";
    static string _DefaultName = "Anonymous";
    static int _MaxNameLength = 30;

    public Account(AccountType type)
    {
        _type = type;

        if (_type == AccountType.Local)
        {
            // Local IDs combine the analytics user ID with a lcl. prefix, while SetUser gives
            // platform IDs and., ios. or und., so the source of an ID shows in its prefix.
            _id = "lcl." + AnalyticsSessionInfo.userId;
            _canEdit = true;
            _authenticated = true;
            _underage = false;
            _hasName = PlayerPrefs.HasKey(_NameKey);

            string name = PlayerPrefs.GetString(_NameKey, _DefaultName);
            // A stored name longer than 30 characters is cut to its first 30; shorter names are
            // kept whole.
            _name = name.Substring(0, Math.Min(_MaxNameLength, name.Length));
        }
        else
        {
            // Platform accounts start unauthenticated with an empty ID and name until SetUser
            // receives an authenticated user.
            _id = "";
            _name = "";
            _hasName = false;
            _canEdit = false;
            _authenticated = false;
            _underage = false;
        }
    }

    public void SetUser(ILocalUser user)
    {
        _authenticated = user.authenticated;

        // When the user is not authenticated only this flag changes; the name, ID and other fields
        // keep their earlier values.
        if (_authenticated)
        {
            _hasName = true;
            // The name now comes from the platform, so it becomes read-only and SetName returns it
            // unchanged.
            _canEdit = false;
            _underage = user.underage;
            _name = user.userName;

            if (_type == AccountType.PlayStore)
            {
                _id = "and." + user.id;
            }
            else if (_type == AccountType.GameCenter)
            {
                _id = "ios." + user.id;
            }
            else
            {
                _id = "und." + user.id;
            }
        }
    }

    public string SetName(string name)
    {
        // A non-editable account ignores the request and hands back its current name.
        if (!_canEdit)
        {
            return _name;
        }

        // An empty string falls back to the default name, which is still saved and marks the name
        // as set.
        if (name.Length == 0)
        {
            name = _DefaultName;
        }

        _name = name;
        _hasName = true;
        PlayerPrefs.SetString(_NameKey, _name);
        PlayerPrefs.Save();

        return _name;
    }
}

// Achievements

public class Achievement
{
    public AchievementType Type => _type;
    public double PercentCompleted => _percent;
    /// <summary>
    /// Completion is judged on the integer progress, not on PercentCompleted.
    /// </summary>
    public bool IsCompleted => _progress >= _increments;
    public int Time => _time;

    public string Title => _title;
    public string Description => _description;

    public Sprite Image
    {
        get 
        {
            if (IsCompleted)
            {
                return _imageComplete;
            }
            else
            {
                return _imageIncomplete;
            }
        }
    }

    public Sprite ImageCompleted => _imageComplete;

    private AchievementType _type;

    private string _title;
    private string _description;
    private int _increments;

    private Sprite _imageComplete;
    private Sprite _imageIncomplete;
    private Color _color;

    private string _localID;
    private string _androidID;
    private string _iosID;

    private double _percent;
    private int _progress;
    private int _time;

    private static string _ProgressKeyFmt = "localAProgress{0}";
    private static string _UpdateKeyFmt = "localAUpdate{0}";

    /// <summary>
    /// Incomplete achievements sort before completed ones. Completed ones are ordered by newest
    /// update time first, and incomplete ones by higher percentage first, then by local ID; for
    /// example, incomplete entries at 40 and 75 percent sort as 75, then 40.
    /// </summary>
    public static int Compare(Achievement a, Achievement b)
    {
        if (a.IsCompleted && !b.IsCompleted)
        {
            return 1;
        }
        else if (!a.IsCompleted && b.IsCompleted)
        {
            return -1;
        }
        else if (a.IsCompleted && b.IsCompleted)
        {
            return b._time.CompareTo(a._time);
        }
        else if (a.PercentCompleted > b.PercentCompleted)
        {
            return -1;
        }
        else if (a.PercentCompleted < b.PercentCompleted)
        {
            return 1;
        }
        else
        {
            return String.Compare(a._localID, b._localID);
        }
    }

    public Achievement(AchievementType type, string id, AchievementDefinition definition)
    {
        _type = type;
        _title = definition.title;
        _description = definition.description;
        _imageComplete = definition.imageComplete;
        _imageIncomplete = definition.imageIncomplete;
        _color = definition.color;

        // The local ID names PlayerPrefs keys and log lines, while the Android and iOS IDs are
        // what get sent to Social.ReportProgress.
        _localID = id;
        _androidID = definition.android;
        _iosID = definition.ios;
        _increments = definition.increments;
        _progress = 0;
        _percent = 0;
        _time = 0;
    }

    /// <summary>
    /// Lets a platform achievement, which carries a platform ID, find its entry; a match on any of
    /// the three IDs counts.
    /// </summary>
    public bool MatchesID(string id)
    {
        if (_localID == id || _androidID == id || _iosID == id)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears progress but leaves the stored time alone; with report set, zero is saved locally or
    /// sent to the platform for the given account type.
    /// </summary>
    public void Reset(AccountType type, bool report)
    {
        _progress = 0;
        _percent = 0;

        if (report)
        {
            if (type == AccountType.Local)
            {
                SaveLocal();
            }
            else if (type == AccountType.GameCenter)
            {
                Social.ReportProgress(_iosID, _percent, OnAchievementSaved);
            }
            else if (type == AccountType.PlayStore)
            {
                Social.ReportProgress(_androidID, _percent, OnAchievementSaved);
            }
        }
    }

    public void LoadSocial(AccountType type, IAchievement achievement)
    {
        // Passing report as false keeps the loaded value from being sent straight back to the
        // platform.
        SetProgress(type, achievement.percentCompleted, false);

        var datetime = achievement.lastReportedDate.ToUniversalTime();
        // The platform's last report date becomes UTC Unix seconds, the same form used for locally
        // saved times.
        _time = (int)((DateTimeOffset)datetime).ToUnixTimeSeconds();

        Debug.Log("Loaded social achievement <" + achievement.id + ", " + _localID + "> with progress = <" + _percent.ToString() + ">");
    }

    public void LoadLocal()
    {
        // Keys are built from the local ID, so local ID 03 reads localAProgress03; a missing key
        // yields 0.
        _progress = PlayerPrefs.GetInt(String.Format(_ProgressKeyFmt, _localID), 0);

        if (_progress < 0)
        {
            _progress = 0;
        }

        // Stored values are clamped to the range 0 through increments, so the percentage below
        // stays within 0 to 100.
        if (_progress > _increments)
        { 
            _progress = _increments;
        }

        // The cast to double avoids integer division: 25 of 200 increments gives 12.5 percent.
        _percent = _progress / (double)_increments * 100;
        _time = PlayerPrefs.GetInt(String.Format(_UpdateKeyFmt, _localID), 0);

        Debug.Log("Loaded local achievement <" + _localID + "> with progress = <" + _percent.ToString() + ">");
    }

    public bool SetProgress(AccountType type, double percent, bool report)
    {
        // Once complete, the achievement is frozen: later calls change nothing and return false,
        // which Platform relies on so completion is announced only once.
        if (_progress == _increments)
        {
            return false;
        }

        if (percent >= 100.0)
        {
            _progress = _increments;
            _percent = 100;
        }
        else if (percent <= 0)
        {
            _progress = 0;
            _percent = 0;
        }
        else
        {
            // Progress rounds down while the exact percentage is kept: 33 percent of 50 increments
            // gives 16.5, stored as 16, with _percent still 33.
            _progress = (int)(percent * _increments * (1.0 / 100));
            _percent = percent;
        }

        if (report)
        {
            // The update time is stamped only when reporting, so a load through LoadSocial keeps
            // the platform's date.
            _time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            if (type == AccountType.Local)
            {
                SaveLocal();
            }
            else if (type == AccountType.GameCenter)
            {
                Social.ReportProgress(_iosID, _percent, OnAchievementSaved);
            }
            else if (type == AccountType.PlayStore)
            {
                Social.ReportProgress(_androidID, _percent, OnAchievementSaved);
            }
        }

        return true;
    }

    public bool IncrementProgress(AccountType type, int increment, bool report)
    {
        if (_progress == _increments)
        {
            return false;
        }

        // Negative increments are accepted and clamped at zero; the percentage is then recomputed
        // from the integer progress.
        _progress += increment;

        if (_progress < 0)
        {
            _progress = 0;
        }
        
        if (_progress > _increments)
        {
            _progress = _increments;
        }

        _time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        _percent = _progress / (double)_increments * 100;

        if (report)
        {
            if (type == AccountType.Local)
            {
                SaveLocal();
            }
            else if (type == AccountType.GameCenter)
            {
                Social.ReportProgress(_iosID, _percent, OnAchievementSaved);
            }
            else if (type == AccountType.PlayStore)
            {
                Debug.LogWarning("Invalid account type -- non-Android device");
            }
        }

        // True only on the call that reaches completion, since a completed achievement returns
        // false at the top.
        return (_progress == _increments);
    }

    /// <summary>
    /// Writes the time and progress under keys derived from the local ID, then flushes both
    /// together.
    /// </summary>
    private void SaveLocal()
    {
        PlayerPrefs.SetInt(String.Format(_UpdateKeyFmt, _localID), _time);
        PlayerPrefs.SetInt(String.Format(_ProgressKeyFmt, _localID), _progress);
        PlayerPrefs.Save();

        Debug.Log("Saved local achievement <" + _localID + "> with progress = <" + _percent.ToString() + ">");
    }

    /// <summary>
    /// Callback for Social.ReportProgress; it only logs the result, so a failed report leaves the
    /// values in memory as they are.
    /// </summary>
    private void OnAchievementSaved(bool success)
    {
        Debug.Log("Reported social achievement <" + _localID + "> with progress = <" + _percent.ToString() + "> and result = <" + success.ToString()+ ">");
    }
}

// Achievement Configuration

public class AchievementConfig : MonoBehaviour
{
    /// <summary>
    /// Platform pairs entry i with AchievementType value i, so this array must follow the enum
    /// order.
    /// </summary>
    public AchievementDefinition[] achievements;
}

public enum AccountType
{
    Local,
    PlayStore,
    GameCenter
}

public enum AchievementType
{
    ThatsNuts,
    Score100,
    Score200,
    Score500,
    Slinger,
    Nutty,
    SharpShooter,
    AntiAir,
    HotPotato,
    BigBoom,
    ChickenSandwich,
    Sluggish,
    Overkill,
    Robust,
    Timelord,
    Stylist
}

/// <summary>
/// Marked Serializable so Unity can show and store these fields inside AchievementConfig in the
/// Inspector.
/// </summary>
[Serializable]
public class AchievementDefinition
{
    public string title;
    public string description;
    public Sprite imageComplete;
    public Sprite imageIncomplete;
    public Color color;
    public string android;
    public string ios;
    /// <summary>
    /// Number of integer steps to completion; a value of 1 makes the achievement all-or-nothing.
    /// </summary>
    public int increments;
}
