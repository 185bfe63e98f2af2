/*
 * Drives the main menu: it swaps the main button column for one of four pages (credits, progress,
 * settings, nut-o-pedia) inside a shared page frame, and slides the title between two heights as a
 * page opens or closes. It also handles the name, score-sharing, reset and info popups. Awake
 * caches components and Settings.Instance before Start authenticates and chooses which popups to
 * show. Every frame, Update watches the screen size and the back action. _vertical holds the
 * orientation and decides the page background, and the single _animation handle is shared so each
 * started title slide stops the previous one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

/// <summary>
/// Main menu UI.
/// </summary>
public class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// ButtonPlay runs this object's scene-change coroutine.
    /// </summary>
    [Header("World")]
    public World world;

    [Header("Title")]
    public GameObject title;
    public TextMeshProUGUI version;
    public TextMeshProUGUI subTitleText;
    public GameObject topButtons;
    public GameObject quitButton;
    /// <summary>
    /// x is the title's anchored y in landscape, and y is its anchored y in portrait.
    /// </summary>
    public Vector2 titlePosition;
    /// <summary>
    /// In portrait the top buttons sit this far above the bottom edge; in landscape they sit this
    /// far below the top edge, as UpdateScreenSize sets.
    /// </summary>
    public float topButtonsPosition;

    [Header("Background")]
    public Sprite[] pageBackgrounds;
    public Vector2[] pageSizes;
    /// <summary>
    /// Added to titlePosition.x in landscape: x while the main buttons show, y while a page is
    /// open, and ShowPage lerps between the two.
    /// </summary>
    public Vector2 pageTitleOffset;
    /// <summary>
    /// Length in seconds of the title slide in ShowPage.
    /// </summary>
    public float pageTime;

    [Header("Pages")]
    public GameObject buttons;
    public Image pages;
    public SettingsUI settings;
    public ProgressUI progress;
    public NutopediaUI nutopedia;
    public CreditsUI credits;

    [Header("Popups")]
    public GameObject namePopup;
    public GameObject sharePopup;
    public GameObject resetPopup;
    public GameObject infoPopup;
    public TextMeshProUGUI shareField;
    public Toggle nameShareToggle;
    public TMP_InputField nameField;

    /// <summary>
    /// Indexed by the integer value of the current account's Type when Start opens the share popup.
    /// </summary>
    public string[] shareDescriptions;

    [Header("Achievements")]
    public AchievementConfig achievements;

    [Header("Actions")]
    public InputAction backAction;

    [Header("Fading")]
    public Image fadeImage;

    /// <summary>
    /// Show the credits.
    /// </summary>
    public void ButtonCredits()
    {
        // The slide runs only when coming from the main buttons; if a page is already open, the
        // title stays where it is.
        if (!pages.gameObject.activeSelf)
        {
            if (_animation != null)
                StopCoroutine(_animation);
            _animation = StartCoroutine(ShowPage(false));
        }

        subTitleText.text = "Credits";

        buttons.SetActive(false);
        pages.gameObject.SetActive(true);

        // Credits uses the orientation-independent background at index 0, so unlike progress and
        // settings it is not refreshed when the screen rotates.
        pages.sprite = pageBackgrounds[0];
        _pagesTransform.sizeDelta = pageSizes[0];

        credits.gameObject.SetActive(true);
        progress.gameObject.SetActive(false);
        settings.gameObject.SetActive(false);
        nutopedia.gameObject.SetActive(false);

        credits.SetPage(0);
    }

    /// <summary>
    /// Open the instagram page.
    /// </summary>
    public void ButtonInstagram()
    {
        Application.OpenURL("https://www.instagram.com/examplestudio/");
    }

    /// <summary>
    /// Open the website page.
    /// </summary>
    public void ButtonWeb()
    {
        Application.OpenURL("https://www.game-site.example");
    }

    /// <summary>
    /// Play the game, or the tutorial.
    /// </summary>
    public void ButtonPlay()
    {
        // TutorialSeen decides whether the fade leads straight to the game scene or to the
        // tutorial first.
        if (_settings.TutorialSeen)
            StartCoroutine(world.ChangeScene("Game", fadeImage));
        else
            StartCoroutine(world.ChangeScene("Tutorial", fadeImage));
    }

    /// <summary>
    /// Show the progress page.
    /// </summary>
    public void ButtonProgress()
    {
        subTitleText.text = "Progress";

        buttons.SetActive(false);
        pages.gameObject.SetActive(true);

        // Portrait picks the tall background at index 2 and landscape the one at index 1;
        // UpdateScreenSize repeats this choice if the screen rotates while the page is open.
        pages.sprite = pageBackgrounds[_vertical ? 2 : 1];
        _pagesTransform.sizeDelta = pageSizes[_vertical ? 2 : 1];

        credits.gameObject.SetActive(false);
        progress.gameObject.SetActive(true);
        settings.gameObject.SetActive(false);
        nutopedia.gameObject.SetActive(false);

        // Resets to the first tab each time the page opens, then passes the current orientation.
        progress.SetPage(0);
        progress.UpdateOrientation(_vertical);

        if (_animation != null)
            StopCoroutine(_animation);
        _animation = StartCoroutine(ShowPage(false));
    }

    /// <summary>
    /// Show the settings page.
    /// </summary>
    public void ButtonSettings()
    {
        // The click sound plays only at full sound level.
        if (_settings.Sound == SoundLevel.Full)
            _audioSource.Play();

        subTitleText.text = "Settings";

        buttons.SetActive(false);
        pages.gameObject.SetActive(true);

        pages.sprite = pageBackgrounds[_vertical ? 2 : 1];
        _pagesTransform.sizeDelta = pageSizes[_vertical ? 2 : 1];

        credits.gameObject.SetActive(false);
        progress.gameObject.SetActive(false);
        settings.gameObject.SetActive(true);
        nutopedia.gameObject.SetActive(false);

        settings.UpdateOrientation(_vertical);

        if (_animation != null)
            StopCoroutine(_animation);
        _animation = StartCoroutine(ShowPage(false));
    }

    /// <summary>
    /// Show the nutopedia page.
    /// </summary>
    public void ButtonNutopedia()
    {
        subTitleText.text = "Nut-o-pedia";

        buttons.SetActive(false);
        pages.gameObject.SetActive(true);

        // Like credits, nut-o-pedia uses background 0 in both orientations.
        pages.sprite = pageBackgrounds[0];
        _pagesTransform.sizeDelta = pageSizes[0];

        credits.gameObject.SetActive(false);
        progress.gameObject.SetActive(false);
        settings.gameObject.SetActive(false);
        nutopedia.gameObject.SetActive(true);

        // Resets to the nut catalogue and its first entry each time the page opens.
        nutopedia.SetPage(0);

        if (_animation != null)
            StopCoroutine(_animation);
        _animation = StartCoroutine(ShowPage(false));
    }

    /// <summary>
    /// Quit the game (if available).
    /// </summary>
    public void ButtonQuit()
    {
        // Awake hides the quit button when Platform.CanQuit is false, but the back action in
        // Update can still reach this.
        Platform.Quit();
    }

    /// <summary>
    /// Return to the main page.
    /// </summary>
    public void ButtonBack()
    {
        if (_settings.Sound == SoundLevel.Full)
            _audioSource.Play();

        buttons.SetActive(true);
        pages.gameObject.SetActive(false);

        if (_animation != null)
            StopCoroutine(_animation);
        // With hide set, ShowPage slides the title from the page height back down to the
        // main-button height.
        _animation = StartCoroutine(ShowPage(true));
    }

    /// <summary>
    /// Agree to score sharing.
    /// </summary>
    public void ButtonShareYes()
    {
        _settings.ShareScores = true;
        // ShareScoresConsent records that the question was answered either way, so both share
        // buttons and the name button set it to true.
        _settings.ShareScoresConsent = true;
        _settings.Save();

        sharePopup.SetActive(false);
    }

    /// <summary>
    /// Reject score sharing.
    /// </summary>
    public void ButtonShareNo()
    {
        _settings.ShareScores = false;
        _settings.ShareScoresConsent = true;
        _settings.Save();

        sharePopup.SetActive(false);
    }

    /// <summary>
    /// Dismiss the info popup.
    /// </summary>
    public void ButtonInfoOkay()
    {
        infoPopup.SetActive(false);

        _settings.ClearInfo();
    }

    /// <summary>
    /// Set your name.
    /// </summary>
    public void ButtonName()
    {
        // The name popup carries its own sharing toggle, so submitting it stores that choice and
        // the consent before the name is applied to the current account.
        _settings.ShareScores = nameShareToggle.isOn;
        _settings.ShareScoresConsent = true;
        _settings.Save();

        Account account = Platform.CurrentAccount();
        account.SetName(nameField.text);

        namePopup.SetActive(false);
    }

    /// <summary>
    /// Reset your scores.
    /// </summary>
    public void ButtonReset()
    {
        Account account = Platform.CurrentAccount();
        // Scores are reset only for an authenticated account, whose ID is passed to the reset
        // request; the popup closes either way.
        if (account.Authenticated)
            StartCoroutine(Scoreboard.ResetScores(account.ID));

        resetPopup.SetActive(false);
    }

    public void ButtonNoReset()
    {
        resetPopup.SetActive(false);
    }

    // Internal.

    Vector2 _lastSize;
    /// <summary>
    /// True when the screen is taller than it is wide; it starts false, which is treated as
    /// landscape.
    /// </summary>
    bool _vertical;

    /// <summary>
    /// Records the screen size so that Update can detect the next change, then changes the layout
    /// only if the orientation flipped. Example: 1080x1920 makes _vertical true, so the top buttons
    /// are anchored along the bottom edge topButtonsPosition above it, and the title sits at
    /// titlePosition.y. 1920x1080 anchors the top buttons along the top edge topButtonsPosition
    /// below it.
    /// </summary>
    void UpdateScreenSize()
    {
        _lastSize.x = Screen.width;
        _lastSize.y = Screen.height;

        // A square screen counts as landscape because the comparison is strict.
        bool vertical = _lastSize.y > _lastSize.x;
        if (vertical == _vertical)
            return;
        _vertical = vertical;

        Vector2 topButtonsMin = Vector2.zero;
        Vector2 topButtonsMax = Vector2.zero;
        Vector2 topButtonsPivot = Vector2.zero;
        Vector2 topButtonsPos = Vector2.zero;

        topButtonsMax.x = 1f;
        topButtonsPivot.x = 0.5f;

        if (_vertical)
        {
            // While a slide runs, ShowPage owns the title position and sets its final value, so
            // the title is left alone here.
            if (_animation == null)
            {
                Vector2 titlePos = Vector2.zero;
                titlePos.y = titlePosition.y;
                _titleTransform.anchoredPosition = titlePos;
            }

            topButtonsPos.y = topButtonsPosition;
        }
        else
        {
            if (_animation == null)
            {
                Vector2 titlePos = Vector2.zero;
                titlePos.y = titlePosition.x;

                // Example: titlePosition.x 100 and pageTitleOffset (0, 200) give 100 with the main
                // buttons showing and 300 with a page open.
                if (pages.gameObject.activeSelf)
                    titlePos.y += pageTitleOffset.y;
                else
                    titlePos.y += pageTitleOffset.x;

                _titleTransform.anchoredPosition = titlePos;
            }

            topButtonsMin.y = 1f;
            topButtonsMax.y = 1f;
            topButtonsPivot.y = 1f;
            topButtonsPos.y = -topButtonsPosition;
        }

        _topButtonsTransform.anchorMin = topButtonsMin;
        _topButtonsTransform.anchorMax = topButtonsMax;
        _topButtonsTransform.pivot = topButtonsPivot;
        _topButtonsTransform.anchoredPosition = topButtonsPos;

        // Only progress and settings have portrait variants, so only they need their layout and
        // background switched between indices 1 and 2.
        if (settings.gameObject.activeInHierarchy)
        {
            settings.UpdateOrientation(_vertical);

            pages.sprite = pageBackgrounds[_vertical ? 2 : 1];
            _pagesTransform.sizeDelta = pageSizes[_vertical ? 2 : 1];
        }

        if (progress.gameObject.activeInHierarchy)
        {
            progress.UpdateOrientation(_vertical);

            pages.sprite = pageBackgrounds[_vertical ? 2 : 1];
            _pagesTransform.sizeDelta = pageSizes[_vertical ? 2 : 1];
        }
    }

    /// <summary>
    /// Over pageTime seconds in landscape, slides the title from the main-button height to the page
    /// height, or back when hide is true. It then snaps the title to the end value and clears
    /// _animation so that UpdateScreenSize may place the title again. Example: with pageTime 0.5
    /// and pageTitleOffset (0, 200), an opening slide 0.25 s in has a at 0.5, putting the title at
    /// titlePosition.x + 100.
    /// </summary>
    IEnumerator ShowPage(bool hide)
    {
        // Waits a frame first: the caller stores this coroutine in _animation, so it can only be
        // cleared at the end once that has happened, even when the slide is skipped in portrait.
        yield return null;

        float t = 0f;
        Vector2 offset = Vector2.zero;

        // Checking _vertical on each step ends the slide as soon as the screen turns portrait, and
        // the title then goes to titlePosition.y.
        while (t < pageTime && !_vertical)
        {
            float a = t / pageTime;
            if (hide)
                a = 1f - a;

            offset.y = titlePosition.x + Mathf.Lerp(pageTitleOffset.x, pageTitleOffset.y, a);
            _titleTransform.anchoredPosition = offset;

            t += Time.deltaTime;
            yield return null;
        }

        if (_vertical)
            offset.y = titlePosition.y;
        else
        {
            if (hide)
                offset.y = titlePosition.x + pageTitleOffset.x;
            else
                offset.y = titlePosition.x + pageTitleOffset.y;
        }

        _titleTransform.anchoredPosition = offset;

        _animation = null;
    }

    void Update()
    {
        // Comparing against _lastSize means UpdateScreenSize runs only on frames where the size
        // changed.
        if (_lastSize.x != Screen.width || _lastSize.y != Screen.height)
            UpdateScreenSize();

        // The back action closes an open page; on the main buttons it quits through Platform
        // instead.
        if (backAction.triggered)
        {
            if (pages.gameObject.activeSelf)
                ButtonBack();
            else
                ButtonQuit();
        }

        // Detect whether or not we have touch input.
        if (!Platform.HasTouchInput && Touchscreen.current != null && Touchscreen.current.primaryTouch.isInProgress)
            Platform.HasTouchInput = true;
    }

    AudioSource _audioSource;
    Settings _settings;

    RectTransform _titleTransform;
    RectTransform _topButtonsTransform;
    RectTransform _pagesTransform;

    Coroutine _animation;

    /// <summary>
    /// Allows all four orientations, shows the version, registers the achievements and
    /// authenticates. Depending on the result, it opens the name popup or the share popup, never
    /// both. The info popup depends only on the settings. UpdateScreenSize runs last so that the
    /// first layout matches the screen.
    /// </summary>
    void Start()
    {
        // Mobile platforms only
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.orientation = ScreenOrientation.AutoRotation;

        version.text = "v" + Application.version;

        Platform.SetAchievements(achievements.achievements);

        AuthenticationResult result = Platform.Authenticate();
        if (result == AuthenticationResult.Name)
            namePopup.SetActive(true);
        else if (result == AuthenticationResult.ScoreSharing)
        {
            Account account = Platform.CurrentAccount();
            // Casts account.Type to int to pick the matching share description.
            shareField.text = shareDescriptions[(int)account.Type];
            sharePopup.SetActive(true);
        }

        if (_settings.ShowInfo)
            infoPopup.SetActive(true);

        UpdateScreenSize();
    }

    /// <summary>
    /// On mobile the frame rate is set to the display refresh rate, for example 60 on a 60 Hz
    /// screen; elsewhere, -1 leaves the platform default. It also caches the audio source, the
    /// settings and the three RectTransforms that the buttons and UpdateScreenSize write to.
    /// Enabling backAction lets Update read its triggered state.
    /// </summary>
    void Awake()
    {
        if (Platform.IsMobilePlatform())
            Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;
        else
            Application.targetFrameRate = -1;

        quitButton.SetActive(Platform.CanQuit());

        _audioSource = GetComponent<AudioSource>();
        _settings = Settings.Instance;

        // Null means no title slide is running, which lets UpdateScreenSize place the title
        // directly.
        _animation = null;

        _titleTransform = title.GetComponent<RectTransform>();
        _topButtonsTransform = topButtons.GetComponent<RectTransform>();
        _pagesTransform = pages.GetComponent<RectTransform>();

        backAction.Enable();
    }
}
