/*
 * Runs one scene's play area: it applies a visual theme to the sky, sun, ground, weather and
 * bloom, configures each scene component, and keeps the round's counters for score, lives, nuts,
 * hits, parachuters, bounces and time. Awake caches the settings, the audio source, a private copy
 * of the ground material and the bloom override. Start picks the theme from the settings and calls
 * Configure, which ends in Reset to begin a round. UpdateScore, UpdateLives, UpdateNuts,
 * UpdateHits, UpdateBounces and StopTime feed the counters, while Update advances time, counts
 * down a time stop and toggles pause. When lives reach zero, the round is recorded, achievements
 * and scores are reported through Platform, and the game-over UI is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class World : MonoBehaviour
{
    [Header("Components")]

    public Backdrop backdrop;
    public Clouds clouds;
    public Critters critters;
    public Grass flowers;
    public Grass grass;
    public Obstacles obstacles;
    public Powerups powerups;
    public Slingshot slingshot;
    public MeshRenderer ground;

    public Music music;
    public Tutorial tutorial;
    public Light sun;
    public Volume volume;
    public GameUI gameUI;

    [Header("Constants")]

    public WorldType type;
    public int size;
    public int maxLives;
    public int startingLives;

    [Header("Materials")]

    public Material groundMaterial;

    [Header("Themes")]

    public Theme[] themes;
    public ParticleSystem flowerWeather;
    public ParticleSystem rainWeather;
    public ParticleSystem snowWeather;

    [Header("Actions")]

    public InputAction pauseAction;
    public InputAction screenshotAction;

    [Header("Sounds")]

    public AudioClip startSound;
    public AudioClip lifeSound;

    [Header("SceneChange")]

    public Color fadeColor;
    public float fadeAlpha;
    public float fadeTime;

    private int _lives;
    private int _score;
    private int _nuts;
    private int _hits;
    private int _parachuters;
    private int _bounces;
    /// <summary>
    /// Counts the rounds started in this scene; each Reset adds one, so the first round is 1.
    /// </summary>
    private int _number;
    private float _time;
    private AudioSource _source;
    private Theme _theme;
    private Material _groundMaterial;
    /// <summary>
    /// Whichever weather system is playing, or null, so time stops and resets can pause or restart
    /// it.
    /// </summary>
    private ParticleSystem _particles;
    private Settings _settings;
    private WorldState _state;
    private Bloom _bloom;

    /// <summary>
    /// Shader property IDs for the two ground colours, looked up once in Awake.
    /// </summary>
    private int _varBottom;
    private int _varTop;

    /// <summary>
    /// Seconds left in the current time stop; _timeStopDivisor holds the stop's starting length, so
    /// their ratio is the clock fraction: StopTime(10) followed by 4 seconds leaves 6, shown as
    /// 0.6.
    /// </summary>
    private float _timeStopTimeout;
    private float _timeStopDivisor;
    /// <summary>
    /// Sums stopped time across every stop in a round and is cleared only by Reset; reaching 30
    /// seconds earns Timelord.
    /// </summary>
    private float _timeStopTotal;
    private bool _timeStopped;
    /// <summary>
    /// Decides whether score and life changes animate in the UI; Configure turns it off for
    /// low-quality mobile outside the tutorial.
    /// </summary>
    private bool _pulseUI;

    public Theme CurrentTheme => _theme;
    public WorldState State => _state;
    public bool TimeStopped => _timeStopped;
    public int Number => _number;
    public int Score => _score;

    /// <summary>
    /// Themes are matched by type, and if none matches nothing changes; a match rebuilds the world
    /// through Configure(true), which also starts a new round.
    /// </summary>
    public void SetTheme(ThemeType theme_type)
    {
        for (int i = 0; i < themes.Length; i++)
        {
            Theme theme = themes[i];

            if (theme.type == theme_type)
            {
                _theme = theme;
                Configure(true);
                break;
            }
        }
    }

    public IEnumerator ChangeScene(string scene, Image fade_image)
    {
        Color color = fadeColor;
        color.a = 0.0f;

        fade_image.gameObject.SetActive(true);
        fade_image.color = color;

        float time = 0;

        while (time < fadeTime)
        {
            time += Time.deltaTime;
            // Clamping to fadeTime makes the last frame set the alpha and volume exactly to their
            // end values before the loop exits.
            if (time >= fadeTime) time = fadeTime;

            color.a = Mathf.Lerp(0.0f, fadeAlpha, time / fadeTime);
            fade_image.color = color;
            // The volume scale runs from 1 down to 0 over fadeTime, whatever its length.
            music.SetVolumeScale(1.0f - time / fadeTime);

            yield return null;
        }

        color.a = fadeAlpha;
        fade_image.color = color;
        music.Configure(true);

        // Handlers are cleared before loading, so Platform holds none from this scene once the
        // next one loads.
        Platform.ClearHandlers();
        SceneManager.LoadScene(scene);
    }

    public void Reset(bool rebuild)
    {
        _score = 0;
        _time = 0;

        // The previous life count is kept so the hearts UI can be emptied below.
        int old = _lives;
        _lives = startingLives;
        _nuts = 0;
        _hits = 0;
        _parachuters = 0;
        _bounces = 0;
        _state = WorldState.Playing;
        _timeStopTimeout = 0;
        _timeStopDivisor = 1;
        _timeStopTotal = 0;
        _timeStopped = false;

        if (_particles != null) _particles.Play();

        _number += 1;

        backdrop.Reset();
        // Critters are reset here only when not rebuilding; Configure passes the same rebuild flag
        // to critters.Configure.
        if (!rebuild) critters.Reset();

        flowers.Reset(FoliageType.Flower);
        grass.Reset(FoliageType.Grass);
        obstacles.Reset();
        slingshot.Reset();

        // Menu worlds have no powerups, lives or score UI, so these steps and the start sound are
        // skipped.
        if (type != WorldType.Menu)
        {
            powerups.Reset();
            // Emptying the old count first brings the hearts back from a round with more lives
            // than heart slots; then every heart is filled.
            gameUI.UpdateLives(old, 0, false, false);
            gameUI.UpdateLives(0, _lives, false, false);
            gameUI.UpdateScore(_score, false);

            if (_settings.Sound != SoundLevel.None)
            {
                _source.PlayOneShot(startSound, 0.5f);
            }
        }
    }

    public void Resume()
    {
        // Only a paused world resumes; in any other state the call does nothing.
        if (_state == WorldState.Paused)
        {
            _state = WorldState.Playing;

            if (type != WorldType.Tutorial)
            {
                gameUI.TogglePauseUI(false);
                gameUI.ToggleGameUI(true);
                // Restores the clock to the remaining fraction of any time stop, after Pause hid
                // it.
                gameUI.UpdateClock(_timeStopped, _timeStopTimeout / _timeStopDivisor);
            }
        }
    }

    public void Pause()
    {
        if (_state == WorldState.Playing)
        {
            _state = WorldState.Paused;

            // Tutorial worlds change state without touching the pause, game or clock UI.
            if (type != WorldType.Tutorial)
            {
                gameUI.TogglePauseUI(true);
                gameUI.ToggleGameUI(false);
                gameUI.UpdateClock(false, 0);
            }
        }
    }

    public void Restart()
    {
        // Reset already sets Playing; the explicit state and the UI toggles close the game-over
        // and pause panels left from the previous round.
        Reset(false);

        _state = WorldState.Playing;
        gameUI.TogglePauseUI(false);
        gameUI.ToggleOverUI(false);
        gameUI.ToggleGameUI(true);
    }

    public void UpdateScore(int score)
    {
        if (type == WorldType.Menu)
        {
            return;
        }

        int old = _score;
        _score += score;

        // Both the old and new totals go to Platform, so score achievements fire only when a
        // threshold is crossed; going from 95 to 105 reports Score100.
        Platform.ReportScore(old, _score);
        gameUI.UpdateScore(_score, _pulseUI);
    }

    public void UpdateLives(int change)
    {
        if (type == WorldType.Menu)
        {
            return;
        }

        if (change < 0 && _settings.Sound != SoundLevel.None)
        {
            _source.PlayOneShot(lifeSound, 0.5f);
        }

        // In the tutorial the last life is never lost: the heart pulses and the count stays at 1.
        if (type == WorldType.Tutorial && _lives == 1 && change < 0)
        {
            gameUI.PulseLife(0);
            return;
        }

        int old = _lives;
        _lives += change;

        // Robust is checked before clamping to maxLives, so going from 5 to 6 or more reports it
        // even if the clamp then lowers the count.
        if (old < 6 && _lives >= 6)
        {
            Platform.ReportAchievement(AchievementType.Robust);
        }

        if (_lives < 0)
        {
            _lives = 0;
        }
        else if (_lives > maxLives)
        {
            _lives = maxLives;
        }

        // The lives UI updates only when the clamped count actually changed, so gaining a life at
        // maxLives shows nothing.
        if (old != _lives)
        {
           gameUI.UpdateLives(old, _lives, true, _pulseUI);
        }

        if (_lives == 0)
        {
            _state = WorldState.Over;

            Account account = Platform.CurrentAccount();
            HighScore score = new HighScore(account.Name, _score);
            // AddGame records the game in the settings and returns its rank, which is shown on the
            // game-over screen.
            int rank = _settings.AddGame(score, _nuts, _hits, _bounces, (int)_time);

            // Any theme other than Classic counts as custom, which reports the Stylist
            // achievement.
            Platform.ReportGame(_nuts, _parachuters, _theme.type != ThemeType.Classic, score, _settings.ShareScores);

            // Posting online needs both the share setting and an authenticated account; the
            // coroutine handle is passed to the score UI.
            if (_settings.ShareScores && account.Authenticated)
            {
                Coroutine result = StartCoroutine(Scoreboard.PostScore(gameUI.overScoreUI, account.ID, score));
                gameUI.overScoreUI.PostScore(result);
            }

            gameUI.SetGameStats(_score, _nuts, _time, rank);
            gameUI.ToggleOverUI(true);
            gameUI.ToggleGameUI(false);
        }
    }

    public void UpdateNuts(int count)
    {
        _nuts += count;
    }

    public void UpdateBounces(int bounces)
    {
        // Keeps the longest bounce count seen this round, not a sum.
        _bounces = Mathf.Max(_bounces, bounces);
    }

    public void UpdateHits(bool parachuting)
    {
        _hits += 1;

        if (parachuting)
        {
            _parachuters += 1;
        }
    }

    /// <summary>
    /// A new stop replaces any remaining one rather than adding to it, and weather particles freeze
    /// until it runs out.
    /// </summary>
    public void StopTime(int seconds)
    {
        _timeStopTimeout = seconds;
        _timeStopDivisor = seconds;
        _timeStopped = true;

        if (_particles != null) _particles.Pause();

        gameUI.UpdateClock(true, 1);
    }

    public void ConfigureWeather()
    {
        bool weather = _settings.Weather;

        // Weather is turned off in the tutorial and on low-quality mobile, whatever the setting
        // says.
        if (type == WorldType.Tutorial)
        {
            weather = false;
        }

        if (weather && Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low)
        {
            weather = false;
        }

        // Stops and clears every weather system and sets _particles to null, so later Play and
        // Pause calls skip weather.
        if (!weather || _theme.weather == ThemeWeatherType.None)
        {
            flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            _particles = null;
        }
        else
        {
            // Exactly one system plays for the chosen weather, and the other two are stopped and
            // cleared.
            if (_theme.weather == ThemeWeatherType.Rainy)
            {
                rainWeather.Play();
                _particles = rainWeather;
                flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            if (_theme.weather == ThemeWeatherType.Snowy)
            {
                snowWeather.Play();
                _particles = snowWeather;
                flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            if (_theme.weather == ThemeWeatherType.Flower)
            {
                flowerWeather.Play();
                _particles = flowerWeather;
                rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }

    void ConfigureBloom()
    {
        // The volume may have no Bloom override, in which case the theme's bloom flag is ignored.
        if (_bloom == null) return;

        bool bloom = _theme.bloom;

        if (Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low)
        {
            bloom = false;
        }

        _bloom.active = bloom;
    }

    /// <summary>
    /// Sky, sun and ground colours, weather and bloom are set first, then each component is
    /// configured with this world, and Reset runs last so the round starts on the configured scene.
    /// </summary>
    void Configure(bool rebuild)
    {
        Camera.main.backgroundColor = _theme.skyColor;
        sun.useColorTemperature = true;
        sun.colorTemperature = _theme.sunTemperature;
        sun.intensity = _theme.sunIntensity;
        _groundMaterial.SetColor(_varBottom, _theme.groundBottomColor);
        _groundMaterial.SetColor(_varTop, _theme.groundTopColor);

        ConfigureWeather();
        ConfigureBloom();

        backdrop.Configure(this, rebuild);
        clouds.Configure(this, rebuild);

        critters.Configure(this, rebuild);
        flowers.Configure(this, FoliageType.Flower, rebuild);
        grass.Configure(this, FoliageType.Grass, rebuild);
        obstacles.Configure(this, rebuild);
        slingshot.Configure(this);

        if (type != WorldType.Menu)
        {
            powerups.Configure(this);
            gameUI.Configure(this);
        }

        _pulseUI = true;

        if (type == WorldType.Tutorial)
        {
            tutorial.Configure(this);
        }

        if (Platform.IsMobilePlatform() && _settings.RenderQuality == QualityLevel.Low && type != WorldType.Tutorial)
        {
            _pulseUI = false;
        }

        Reset(rebuild);
    }

    void Update()
    {
        // Only Game worlds keep time and listen for pause, and a finished round stops here too.
        if (_state == WorldState.Over || type != WorldType.Game)
        {
            return;
        }

        // While paused, neither round time nor a time stop advances, but the pause action is still
        // read below so play can resume.
        if (_state != WorldState.Paused)
        {
            _time += Time.deltaTime;

            if (_timeStopped)
            {
                _timeStopTimeout -= Time.deltaTime;
                _timeStopTotal += Time.deltaTime;

                // After the first report Timelord is complete, so reports in later frames change
                // nothing.
                if (_timeStopTotal >= 30)
                {
                    Platform.ReportAchievement(AchievementType.Timelord);
                }

                // The timeout is clamped to zero so the clock shows empty when the stop ends, and
                // the weather resumes.
                if (_timeStopTimeout < 0)
                {
                    _timeStopTimeout = 0;
                    _timeStopped = false;
                    if (_particles != null) _particles.Play();
                }

                gameUI.UpdateClock(_timeStopped, _timeStopTimeout / _timeStopDivisor);
            }
        }

        if (pauseAction.triggered)
        {
            if (_state == WorldState.Paused)
            {
                Resume();
            }
            else if (_state == WorldState.Playing)
            {
                Pause();
            }
        }
    }

    void Start()
    {
        // The first theme is the fallback when no theme matches the saved setting.
        _theme = themes[0];

        for (int i = 0; i < themes.Length; i++)
        {
            if (themes[i].type == _settings.Theme)
            {
                _theme = themes[i];
                break;
            }
        }

        Configure(false);
    }

    void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _particles = null;
        // The ground material is copied, so SetColor changes only this world's ground and not the
        // shared asset.
        _groundMaterial = new Material(groundMaterial);
        _varBottom = Shader.PropertyToID("_Bottom");
        _varTop = Shader.PropertyToID("_Top");

        if (volume)
        {
            // TryGet leaves _bloom null when the profile has no Bloom, which ConfigureBloom checks
            // for.
            volume.profile.TryGet<Bloom>(out _bloom);
        }

        _number = 0;
        _pulseUI = false;

        ground.sharedMaterial = _groundMaterial;

        // The pause action must be enabled before its triggered flag can report presses in Update.
        if (pauseAction != null)
        {
            pauseAction.Enable();
        }
    }

    void OnDestroy()
    {
        // Awake enabled the pause action; it is disabled with its owner, on a scene change too.
        if (pauseAction != null)
        {
            pauseAction.Disable();
        }
    }
}

public enum WorldType
{
    Menu,
    Game,
    Tutorial
}

public enum WorldState
{
    Playing,
    Paused,
    Over
}
