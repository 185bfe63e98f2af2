using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

// MARK: SettingsUI
// The SettingsUI class that controls the UI for the game settings.
public class SettingsUI : MonoBehaviour
{

// MARK: Inspector
// ---------
// Inspector
// ---------
// Editable properties within the Inspector.
    [Header("Components")]
    public World world;
    public RectTransform settingsLeft;
    public RectTransform settingsRight;
    public RectTransform settingsName;
    public GameObject resetPopup;
    public RectTransform verticalSeparator;
    [Header("Sizing")]
    public Vector2[] leftPositions;
    public Vector2[] leftSizes;
    public Vector2[] rightPositions;
    public Vector2[] rightSizes;
    public Vector2[] namePositions;
    public Vector2[] nameSizes;
    public float rowHeight;
    public float mobileOffset;
    [Header("Colors")]
    public Color labelEnabled;
    public Color labelDisabled;
    [Header("Graphics")]
    public TMP_Dropdown theme;
    public TMP_Dropdown quality;
    public Toggle weather;
    public TextMeshProUGUI weatherLabel;
    public Toggle fullscreen;
    public GameObject fullscreenRow;
    [Header("Sound")]
    public TMP_Dropdown sound;
    public Toggle soundMusic;
    [Header("Player")]
    public TMP_InputField nameEdit;
    public TextMeshProUGUI nameText;
    public Image nameIcon;
    public Toggle shareScores;
    public Sprite[] platformIcons;

// MARK: Members
// -------
// Members
// -------
// Internal class members.
    private AudioSource _source;
    private Settings _settings;
    private bool _settingsLoading;
    List<TMP_Dropdown.OptionData> _themeOptions;

// MARK: Interface
// ---------
// Interface
// ---------
// API methods that can be called on the class.
    // Update orientation
    public void UpdateOrientation(bool vertical)
    {
        var offset = Vector2.zero;
        // Positions and sizes use index 0 for landscape and index 1 for portrait; each array needs
        // at least two entries.
        if (!Platform.IsDesktopPlatform())
            offset.y = mobileOffset; // Offset down a little from the top for the mobile scaling offset
        verticalSeparator.gameObject.SetActive(!vertical);
        if (vertical)
        {
            settingsName.anchoredPosition = namePositions[1] + offset;
            settingsName.sizeDelta = nameSizes[1];
            settingsLeft.anchoredPosition = leftPositions[1] + offset;
            settingsLeft.sizeDelta = leftSizes[1];
            // This extra row offset applies only to the right panel in portrait on mobile.
            if (!Platform.IsDesktopPlatform())
                offset.y += rowHeight; // Offset down the separators on vertical mobile
            settingsRight.anchoredPosition = rightPositions[1] + offset;
            settingsRight.sizeDelta = rightSizes[1];
        }
        else
        {
            settingsName.anchoredPosition = namePositions[0] + offset;
            settingsName.sizeDelta = nameSizes[0];
            settingsLeft.anchoredPosition = leftPositions[0] + offset;
            settingsLeft.sizeDelta = leftSizes[0];
            settingsRight.anchoredPosition = rightPositions[0] + offset;
            settingsRight.sizeDelta = rightSizes[0];
        }
    }
    // Menu callback to toggle music sound response
    public void ToggleMusic()
    {
        // This guard ignores the change events that fire while ApplySettings writes saved values
        // into the controls.
        if (_settingsLoading)
            return;
        _settings.SoundMusic = soundMusic.isOn;
        _settings.Save();
        world.music.Configure(false);
    }
    // Menu callback to toggle fullscreen display response
    public void ToggleFullscreen()
    {
        if (_settingsLoading)
            return;
        _settings.FullScreen = fullscreen.isOn;
        _settings.Save();
    }
    // Menu callback to toggle weather animation response
    public void ToggleWeather()
    {
        if (_settingsLoading)
            return;
        _settings.Weather = weather.isOn;
        _settings.Save();
        world.ConfigureWeather();
    }
    // Menu callback to toggle score sharing response
    public void ToggleSharing()
    {
        if (_settingsLoading)
            return;
        _settings.ShareScores = shareScores.isOn;
        _settings.Save();
        // Turning sharing off opens the reset popup.
        if (!_settings.ShareScores)
            resetPopup.SetActive(true);
    }
    // Menu callback to select quality response
    public void MenuQuality()
    {
        if (_settingsLoading)
            return;
        _settings.RenderQuality = (QualityLevel)quality.value;
        _settings.Save();

        // Force enable/disable weather based on quality
        if (Platform.IsMobilePlatform())
        {
            // Setting weather.isOn would fire ToggleWeather; the flag stops that from overwriting
            // the saved Weather preference.
            _settingsLoading = true;
            if (_settings.RenderQuality == QualityLevel.Low)
            {
                weather.isOn = false;
                weather.interactable = false;
                weatherLabel.color = labelDisabled;
            }
            else
            {
                // The saved preference comes back when the quality is raised from Low.
                weather.isOn = _settings.Weather;
                weather.interactable = true;
                weatherLabel.color = labelEnabled;
            }
            _settingsLoading = false;
        }
        // The theme is applied again so the world picks up the new quality.
        world.SetTheme(_settings.Theme);
    }
    // Menu callback to select sound response
    public void MenuSound()
    {
        if (_settingsLoading)
            return;
        _settings.Sound = (SoundLevel)sound.value;
        _settings.Save();
    }
    // Menu callback to select theme response
    public void MenuTheme()
    {
        if (_settingsLoading)
            return;
        // The dropdown index counts only enabled themes, so it is at most the number of themes.
        if (theme.value < 0 || theme.value >= world.themes.Length)
            return;
        // Find un-forbidden index
        var offset = 0;
        for (var t = 0; t < world.themes.Length; t++)
        {
            // Skip disabled themes
            if (!world.themes[t].enabled)
            {
                offset++;
                continue;
            }
            if (t - offset == theme.value)
                break;
        }
        _settings.Theme = world.themes[theme.value+offset].type;
        _settings.Save();
        world.SetTheme(_settings.Theme);
    }
    // Menu callback to input name response
    public void InputName()
    {
        if (_settingsLoading)
            return;
        Platform.SetDisplayName(nameEdit.text);
    }

// MARK: Implementation
// --------------
// Implementation
// --------------
// Internal class implementation.
    // Apply loaded settings to UI
    private void ApplySettings()
    {
        // Prevent option events from firing while loading from settings
        _settingsLoading = true;
        // Dropdown values are assumed to follow the enum order of QualityLevel and SoundLevel.
        quality.value = (int)_settings.RenderQuality;
        sound.value = (int)_settings.Sound;
        var offset = 0;
        for (var t = 0; t < world.themes.Length; t++)
        {
            if (!world.themes[t].enabled)
            {
                offset++;
                continue;
            }
            if (world.themes[t].type == _settings.Theme)
            {
                // This is the reverse of the mapping in MenuTheme: the themes index minus the
                // disabled themes before it.
                theme.value = t - offset;
                break;
            }
        }
        fullscreen.isOn = _settings.FullScreen;
        soundMusic.isOn = _settings.SoundMusic;
        shareScores.isOn = _settings.ShareScores;

        // Force enable/disable weather based on quality
        if (Platform.IsMobilePlatform())
        {
            if (_settings.RenderQuality == QualityLevel.Low)
            {
                weather.isOn = false;
                weather.interactable = false;
                weatherLabel.color = labelDisabled;
            }
            else
            {
                weather.isOn = _settings.Weather;
                weather.interactable = true;
                weatherLabel.color = labelEnabled;
            }
        }
        else weather.isOn = _settings.Weather;

        // Handle editable name
        var account = Platform.CurrentAccount();
        if (account.Editable)
        {
            nameEdit.gameObject.SetActive(true);
            nameText.gameObject.SetActive(false);
            nameIcon.gameObject.SetActive(false);
            nameEdit.text = account.Name;
        }
        else
        {
            nameEdit.gameObject.SetActive(false);
            nameText.gameObject.SetActive(true);
            nameIcon.gameObject.SetActive(true);
            nameText.text = account.Name;
            // The platformIcons array must be ordered by the account type enum values.
            nameIcon.sprite = platformIcons[(int)account.Type];
        }

        // Resume accepting option events
        _settingsLoading = false;
    }

    // Start method
    void Start()
    {
        // Application settings
        theme.options = _themeOptions;
        ApplySettings();
    }

    // Awake method
    void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _settingsLoading = false;

        // Separate options allocated for easier dynamic removal
        _themeOptions = new List<TMP_Dropdown.OptionData>();
        // Only enabled themes are listed, so dropdown indices skip disabled ones.
        for (var t = 0; t < world.themes.Length; t++)
        {
            // Forbid a theme from appearing on certain platforms
            if (!world.themes[t].enabled)
                continue;
            var option = new TMP_Dropdown.OptionData(world.themes[t].name);
            _themeOptions.Add(option);
        }
        
        // Disable fullscreen toggle on mobile
        fullscreenRow.SetActive(Platform.IsDesktopPlatform());
    }
}
