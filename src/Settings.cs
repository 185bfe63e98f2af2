/*
 * Holds player settings, the high-score table and cumulative stats in a singleton backed by
 * PlayerPrefs. The first Instance access constructs it and runs Load, which reads each key with a
 * default and applies fullscreen and render quality at once. Setters change only memory, except
 * FullScreen and RenderQuality, which also apply to the engine. Nothing persists until Save, which
 * AddGame and ResetScores call. A stored version number decides whether ShowInfo is raised.
 */
using System;
using UnityEngine;


public class Settings
{
    private static Settings _Instance;

    /// <summary>
    /// Written by every Load and Save; a stored value below it turns on ShowInfo.
    /// </summary>
    private static int _Version = 2;

    private static string _VersionKey = "version";
    private static string _FullScreenKey = "fullScreen";
    private static string _WeatherKey = "weather";
    private static string _AutoQualityKey = "autoQuality";
    private static string _RenderQualityKey = "renderQuality";
    private static string _ThemeKey = "theme";
    /// <summary>
    /// Expands to scoreValue0 through scoreValue7 for the slots of the table.
    /// </summary>
    private static string _ScoreValueKeyFormat = "scoreValue{0}";
    private static string _ScoreTimeKeyFormat = "scoreTime{0}";
    private static string _ShareScoresKey = "shareScores";
    private static string _ShareScoresConsentKey = "shareScoresConsent";
    private static string _SoundLevelKey = "soundLevel";
    private static string _SoundMusicKey = "soundMusic";
    private static string _TutorialKey = "tutorial";
    private static string _StatGamesValueKey = "statGames";
    private static string _StatLongestValueKey = "statLongest";
    private static string _StatNutsValueKey = "statNuts";
    private static string _StatHitsValueKey = "statHits";
    private static string _StatBouncesValueKey = "statBounces";

    /// <summary>
    /// Fixed table size: Load allocates this many entries, and AddGame, Save and ResetScores index
    /// all of them.
    /// </summary>
    private static int _MaxScores = 8;

    private QualityLevel _renderQuality;
    private ThemeType _theme;
    private HighScore[] _scores;
    private GameStats _stats;
    private bool _fullScreen;
    private bool _weather;
    private bool _shareScores;
    private bool _shareScoresConsent;
    private SoundLevel _soundLevel;
    private bool _soundMusic;
    private bool _autoQuality;
    private bool _tutorial;
    private bool _showInfo;

    public bool TutorialSeen { get { return _tutorial; } set { _tutorial = value; } }
    /// <summary>
    /// The enum value is used directly as the quality index, so Very_Low selects level 0 and High
    /// level 3.
    /// </summary>
    public QualityLevel RenderQuality { get { return _renderQuality; } set { _renderQuality = value; QualitySettings.SetQualityLevel((int)value); } }
    public ThemeType Theme { get { return _theme; } set { _theme = value; } }
    public SoundLevel Sound { get { return _soundLevel; } set { _soundLevel = value; } }
    public bool SoundMusic { get { return _soundMusic; } set { _soundMusic = value; } }
    public bool ShareScores { get { return _shareScores; } set { _shareScores = value; } }
    public bool FullScreen { get { return _fullScreen; } set { _fullScreen = value; Platform.SetFullScreen(value); } }
    public bool Weather { get { return _weather; } set { _weather = value; } }
    public bool ShareScoresConsent { get { return _shareScoresConsent; } set { _shareScoresConsent = value; } }
    /// <summary>
    /// Returns the array itself, so callers see later sorts and can change entries in place.
    /// </summary>
    public HighScore[] HighScores { get { return _scores; } }
    public GameStats Stats { get { return _stats; } }
    public bool ShowInfo { get { return _showInfo; } }
    
    public static Settings Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new Settings();
                _Instance.Load();
            }
            
            return _Instance;
        }
    }

    /// <summary>
    /// Returns the table slot the new score ends up in, or -1 if it beats no entry. The loop finds
    /// the first lower entry, writes the score and time into the last, lowest slot, and the sort
    /// moves it up. It expects the table already sorted from highest to lowest. For
    /// [500,300,300,100,0,0,0,0] and a new 300, i stops at 3, then steps back past both 300s to
    /// index 1.
    /// </summary>
    public int AddGame(HighScore score, int nuts, int hits, int bounces, int duration)
    {
        int index = -1;
        for (int i = 0; i < _MaxScores; i++)
        {
            if (score.score > _scores[i].score)
            {
                _scores[_MaxScores - 1].score = score.score;
                _scores[_MaxScores - 1].time = score.time;
                index = i;
                // The resort puts a newer score before equal older ones, so it ranks above them.
                while (index > 0 && _scores[index - 1].score == score.score) index--;
                break;
            }
        }

        Array.Sort(_scores, HighScore.Compare);
        
        // Stats update whether or not the score ranked: games, nuts and hits accumulate, while
        // longest and bounces keep only their maxima.
        _stats.games++;
        _stats.nuts += nuts;
        _stats.hits += hits;
        _stats.longest = Mathf.Max(_stats.longest, duration);
        _stats.bounces = Mathf.Max(_stats.bounces, bounces);

        // Save writes every field, so settings changed through setters since the last save are
        // persisted here too.
        Save();

        return index;
    }

    /// <summary>
    /// Zeros every score and time and saves; cumulative stats are left as they are.
    /// </summary>
    public void ResetScores()
    {
        for (int i = 0; i < _MaxScores; i++)
        {
            _scores[i].score = 0;
            _scores[i].time = 0;
        }

        Save();
    }

    public void Save()
    {
        // Booleans are stored as 1 or 0 and read back as true when greater than 0.
        PlayerPrefs.SetInt(_FullScreenKey, _fullScreen ? 1 : 0);
        PlayerPrefs.SetInt(_WeatherKey, _weather ? 1 : 0);
        PlayerPrefs.SetInt(_AutoQualityKey, _autoQuality ? 1 : 0);
        PlayerPrefs.SetInt(_RenderQualityKey, (int)_renderQuality);
        PlayerPrefs.SetInt(_ThemeKey, (int)_theme);
        PlayerPrefs.SetInt(_ShareScoresKey, _shareScores ? 1 : 0);
        PlayerPrefs.SetInt(_ShareScoresConsentKey, _shareScoresConsent ? 1 : 0);
        PlayerPrefs.SetInt(_SoundLevelKey, (int)_soundLevel);
        PlayerPrefs.SetInt(_SoundMusicKey, _soundMusic ? 1 : 0);
        PlayerPrefs.SetInt(_TutorialKey, _tutorial ? 1 : 0);

        for (int i = 0; i < _MaxScores; i++)
        {
            PlayerPrefs.SetInt(string.Format(_ScoreValueKeyFormat, i), _scores[i].score);
            PlayerPrefs.SetInt(string.Format(_ScoreTimeKeyFormat, i), _scores[i].time);
        }

        PlayerPrefs.SetInt(_StatGamesValueKey, _stats.games);
        PlayerPrefs.SetInt(_StatLongestValueKey, _stats.longest);
        PlayerPrefs.SetInt(_StatNutsValueKey, _stats.nuts);
        PlayerPrefs.SetInt(_StatHitsValueKey, _stats.hits);
        PlayerPrefs.SetInt(_StatBouncesValueKey, _stats.bounces);

        PlayerPrefs.SetInt(_VersionKey, _Version);

        PlayerPrefs.Save();
    }

    public void ClearInfo()
    {
        _showInfo = false;
    }

    private void Load()
    {
        _fullScreen = PlayerPrefs.GetInt(_FullScreenKey, 1) > 0;
        Platform.SetFullScreen(_fullScreen);

        _weather = PlayerPrefs.GetInt(_WeatherKey, 0x1) > 0;
        
        // On first run the key is absent, so a platform default quality is chosen and saved
        // together with the flag. Later runs read the stored quality instead.
        _autoQuality = PlayerPrefs.GetInt(_AutoQualityKey, 0x0) > 0;
        
        if (!_autoQuality) {
            _renderQuality = Platform.DefaultQuality();
            _autoQuality = true;
            PlayerPrefs.SetInt(_AutoQualityKey, _autoQuality ? 1 : 0);
            PlayerPrefs.SetInt(_RenderQualityKey, (int)_renderQuality);
            PlayerPrefs.Save();
        } else {
            // Falls back to the engine's current quality level if no quality was stored.
            _renderQuality = (QualityLevel)PlayerPrefs.GetInt(_RenderQualityKey, QualitySettings.GetQualityLevel());
        }

        _theme = (ThemeType)PlayerPrefs.GetInt(_ThemeKey, 0x0);
        // Sound defaults to Full and music to on for a first run.
        _soundLevel = (SoundLevel)PlayerPrefs.GetInt(_SoundLevelKey, (int)SoundLevel.Full);
        _soundMusic = PlayerPrefs.GetInt(_SoundMusicKey, 0x1) > 0;
        _tutorial = PlayerPrefs.GetInt(_TutorialKey, 0x0) > 0;
        _shareScores = PlayerPrefs.GetInt(_ShareScoresKey, 0x0) > 0;
        _shareScoresConsent = PlayerPrefs.GetInt(_ShareScoresConsentKey, 0x0) > 0;

        _scores = new HighScore[_MaxScores];

        for (int i = 0; i < _MaxScores; i++)
        {
            _scores[i].score = PlayerPrefs.GetInt(string.Format(_ScoreValueKeyFormat, i), 0);
            _scores[i].time = PlayerPrefs.GetInt(string.Format(_ScoreTimeKeyFormat, i), 0);
        }

        // Applied after loading so either branch above takes effect in the engine.
        QualitySettings.SetQualityLevel((int)_renderQuality);

        _stats.games = PlayerPrefs.GetInt(_StatGamesValueKey, 0);
        _stats.longest = PlayerPrefs.GetInt(_StatLongestValueKey, 0);
        _stats.nuts = PlayerPrefs.GetInt(_StatNutsValueKey, 0);
        _stats.hits = PlayerPrefs.GetInt(_StatHitsValueKey, 0);
        _stats.bounces = PlayerPrefs.GetInt(_StatBouncesValueKey, 0);

        // With a stored version, ShowInfo is raised only when it is older than _Version.
        if (PlayerPrefs.HasKey(_VersionKey)) {
            var version = PlayerPrefs.GetInt(_VersionKey, _Version);
            _showInfo = version < _Version;
        }
        else {
            // Without a stored version, ShowInfo needs at least 3 games and a top score of at
            // least 300, so a fresh install with 0 games gets false.
            _showInfo = _stats.games >= 3 && _scores[0].score >= 300;
        }

        // Writing the current version here means the next Load finds no older version and does not
        // raise ShowInfo again.
        PlayerPrefs.SetInt(_VersionKey, _Version);

        PlayerPrefs.Save();
    }
}

/// <summary>
/// None silences even the achievement popup. Minimal allows the popup sound but not button hover or
/// credits clicks. Full allows all three.
/// </summary>
public enum SoundLevel
{
    None,
    Minimal,
    Full
}

/// <summary>
/// Ordinals 0 to 3 are passed straight to QualitySettings as the quality index.
/// </summary>
public enum QualityLevel
{
    Very_Low,
    Low,
    Medium,
    High
}

/// <summary>
/// Stored field by field under separate PlayerPrefs keys in Settings.
/// </summary>
[Serializable]
public struct GameStats
{
    public int games;
    public int longest;
    public int nuts;
    public int hits;
    public int bounces;
}
