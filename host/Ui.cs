// Part of the start, which does Unity's part: builds UI objects in code as a scene's hierarchy and
// persistent listeners would (texts, images, buttons, toggles, dropdowns, input fields), plus the
// widgets both the menu and the game use (ScoreUI with its rows and spinner, achievement rows).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class Ui
{
    public static readonly Color White = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public static readonly Color Ink = new Color(0.25f, 0.16f, 0.08f, 1.0f);
    public static readonly Color Highlight = new Color(1.0f, 0.85f, 0.35f, 1.0f);
    public static readonly Color Pressed = new Color(0.8f, 0.55f, 0.2f, 1.0f);
    public static readonly Color Faded = new Color(0.6f, 0.6f, 0.6f, 0.6f);

    private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
    private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
    private static GameObject _prefabs;
    private static readonly List<RectTransform> _layout = new List<RectTransform>();

    /// <summary>
    /// A placeholder sprite named after what it stands for; the same name gives the same sprite.
    /// </summary>
    public static Sprite Sprite(string name)
    {
        if (!_sprites.TryGetValue(name, out var sprite))
        {
            sprite = new Sprite(name);
            _sprites[name] = sprite;
        }
        return sprite;
    }

    public static Sprite[] Sprites(params string[] names)
    {
        return Array.ConvertAll(names, Sprite);
    }

    /// <summary>
    /// A silent placeholder clip with a name and a length.
    /// </summary>
    public static AudioClip Clip(string name, float seconds = 0.2f)
    {
        if (!_clips.TryGetValue(name, out var clip))
        {
            clip = AudioClip.Create(name, Mathf.Max(1, (int)(seconds * 44100)), 1, 44100, false);
            _clips[name] = clip;
        }
        return clip;
    }

    public static AudioSource Source(GameObject go, string clip, float seconds = 0.2f)
    {
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip, seconds);
        return source;
    }

    /// <summary>
    /// A prefab: built under an inactive holder, so it stays asleep while its clones, made by
    /// Instantiate, come out active.
    /// </summary>
    public static GameObject Prefab(string name, bool rect = true)
    {
        if (_prefabs == null)
        {
            _prefabs = new GameObject("Prefabs");
            _prefabs.SetActive(false);
        }
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(_prefabs.transform, false);
        return go;
    }

    /// <summary>
    /// Marks an object whose place follows the screen's orientation, for show to print.
    /// </summary>
    public static RectTransform Track(RectTransform rect)
    {
        _layout.Add(rect);
        return rect;
    }

    /// <summary>
    /// One line per tracked object on screen: its anchors and place (position and size, or the
    /// insets when it stretches).
    /// </summary>
    public static List<string> LayoutLines()
    {
        _layout.RemoveAll(rect => rect == null);
        var lines = new List<string>();
        foreach (var r in _layout)
        {
            if (!r.gameObject.activeInHierarchy)
                continue;
            string place = r.anchorMin == r.anchorMax
                ? $"pos {V(r.anchoredPosition)} size {V(r.sizeDelta)}"
                : $"offsets {V(r.offsetMin)} {V(r.offsetMax)}";
            var image = r.GetComponent<Image>();
            if (image != null && image.sprite != null)
                place += " sprite " + image.sprite.name;
            lines.Add($"{r.name}: anchors {V(r.anchorMin)}-{V(r.anchorMax)} {place}");
        }
        return lines;
    }

    private static string V(Vector2 v)
    {
        return FormattableString.Invariant($"({v.x:0.##}, {v.y:0.##})");
    }

    /// <summary>
    /// A UI object with a RectTransform under a parent, anchored at the parent's centre.
    /// </summary>
    public static GameObject Node(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static RectTransform Rect(Component c)
    {
        return c.GetComponent<RectTransform>();
    }

    public static RectTransform Rect(GameObject go)
    {
        return go.GetComponent<RectTransform>();
    }

    public static RectTransform Place(Component c, float x, float y, float w, float h)
    {
        return Place(c.gameObject, x, y, w, h);
    }

    public static RectTransform Place(GameObject go, float x, float y, float w, float h)
    {
        var rect = Rect(go);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(w, h);
        return rect;
    }

    /// <summary>
    /// Stretches to fill the parent, inset by the given offsets.
    /// </summary>
    public static RectTransform Fill(GameObject go, float inset = 0.0f)
    {
        var rect = Rect(go);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = new Vector2(1.0f, 1.0f);
        rect.offsetMin = new Vector2(inset, inset);
        rect.offsetMax = new Vector2(-inset, -inset);
        return rect;
    }

    /// <summary>
    /// Anchors to the parent's top edge, stretched across its width, as list rows are.
    /// </summary>
    public static RectTransform TopRow(GameObject go)
    {
        var rect = Rect(go);
        rect.anchorMin = new Vector2(0.0f, 1.0f);
        rect.anchorMax = new Vector2(1.0f, 1.0f);
        rect.pivot = new Vector2(0.5f, 1.0f);
        return rect;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text, float size = 36.0f, bool active = true)
    {
        var go = Node(name, parent, false);
        var label = go.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        label.color = Ink;
        go.SetActive(active);
        return label;
    }

    public static Image Image(string name, Transform parent, string sprite, bool active = true)
    {
        return Image(name, parent, sprite, White, active);
    }

    public static Image Image(string name, Transform parent, string sprite, Color color, bool active = true)
    {
        var go = Node(name, parent, false);
        var image = go.AddComponent<Image>();
        image.sprite = sprite != null ? Sprite(sprite) : null;
        image.color = color;
        go.SetActive(active);
        return image;
    }

    /// <summary>
    /// An image drawn partly, by its fillAmount (bars, clocks, hearts).
    /// </summary>
    public static Image Filled(string name, Transform parent, string sprite, Color color)
    {
        var image = Image(name, parent, sprite, color);
        image.fillAmount = 1.0f;
        return image;
    }

    /// <summary>
    /// A Button whose onClick calls the handler, as a persistent listener does; with a label its
    /// text is a child named NAME + "Label". Styled buttons get a ButtonUI (looks, wobble, hover
    /// sound).
    /// </summary>
    public static Button Button(string name, Transform parent, string label, Action onClick, bool styled = true, bool active = true)
    {
        var go = Node(name, parent, false);
        var image = go.AddComponent<Image>();
        image.sprite = Sprite(label != null ? "ButtonNormal" : name + "Icon");
        image.color = White;
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(() => onClick());
        if (label != null)
            Fill(Text(name + "Label", go.transform, label).gameObject);
        if (styled)
            Style(go, label != null ? "Button" : name + "Icon");
        go.SetActive(active);
        return button;
    }

    /// <summary>
    /// Same as Button, returning its ButtonUI, for the fields that hold ButtonUI (tabs, arrows).
    /// </summary>
    public static ButtonUI StyledButton(string name, Transform parent, string label, Action onClick, bool active = true)
    {
        return Button(name, parent, label, onClick, true, active).GetComponent<ButtonUI>();
    }

    private static void Style(GameObject go, string art)
    {
        Source(go, "ButtonHover", 0.15f);
        var ui = go.AddComponent<ButtonUI>();
        bool icon = art != "Button";
        ui.spriteNormal = Sprite(icon ? art : art + "Normal");
        ui.spriteSelected = Sprite(art + "Selected");
        ui.spriteHighlight = Sprite(art + "Highlight");
        ui.spritePressed = Sprite(art + "Pressed");
        ui.spriteDisabled = Sprite(art + "Disabled");
        ui.colorNormal = icon ? White : Ink;
        ui.colorSelected = Highlight;
        ui.colorHighlight = Highlight;
        ui.colorPressed = Pressed;
        ui.colorDisabled = Faded;
        ui.spriteColors = icon;
        ui.animate = true;
        ui.animationAngles = new[] { 8.0f, -6.0f, 3.0f, 0.0f };
        ui.animationTime = 0.06f;
    }

    /// <summary>
    /// A Toggle with a checkmark and a label (NAME + "Label"); each change of isOn calls the
    /// handler, if any, as the settings page's listeners do.
    /// </summary>
    public static Toggle Toggle(string name, Transform parent, string label, bool isOn, Action onChanged)
    {
        var go = Node(name, parent, false);
        var box = Image(name + "Box", go.transform, "ToggleBox");
        Place(box, -150.0f, 0.0f, 48.0f, 48.0f);
        var check = Image(name + "Check", box.transform, "ToggleCheck");
        Fill(check.gameObject);
        var toggle = go.AddComponent<Toggle>();
        toggle.isOn = isOn;
        if (onChanged != null)
            toggle.onValueChanged.AddListener(_ => onChanged());
        if (label != null)
            Place(Text(name + "Label", go.transform, label), 60.0f, 0.0f, 260.0f, 48.0f);
        go.SetActive(true);
        return toggle;
    }

    /// <summary>
    /// A TMP_Dropdown holding the options; each change of value calls the handler.
    /// </summary>
    public static TMP_Dropdown Dropdown(string name, Transform parent, string[] options, Action onChanged)
    {
        var go = Node(name, parent, false);
        var image = go.AddComponent<Image>();
        image.sprite = Sprite("DropdownFrame");
        var dropdown = go.AddComponent<TMP_Dropdown>();
        dropdown.options = new List<TMP_Dropdown.OptionData>();
        foreach (var option in options)
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        dropdown.value = 0;
        dropdown.onValueChanged.AddListener(_ => onChanged());
        go.SetActive(true);
        return dropdown;
    }

    /// <summary>
    /// A TMP_InputField; the handler, if any, runs when an edit ends, as the name field's listener
    /// does.
    /// </summary>
    public static TMP_InputField Input(string name, Transform parent, Action onEndEdit)
    {
        var go = Node(name, parent, false);
        var image = go.AddComponent<Image>();
        image.sprite = Sprite("InputFrame");
        var field = go.AddComponent<TMP_InputField>();
        if (onEndEdit != null)
            field.onEndEdit.AddListener(_ => onEndEdit());
        go.SetActive(true);
        return field;
    }

    /// <summary>
    /// One score row (rank, heading, score over a background), the prefab ScoreUI clones.
    /// </summary>
    public static GameObject ScoreRowPrefab()
    {
        var go = Prefab("ScoreRow");
        TopRow(go);
        var row = go.AddComponent<ScoreRowUI>();
        row.background = go.AddComponent<Image>();
        row.background.sprite = Sprite("ScoreRow");
        row.rank = RowText("Rank", go.transform, 0.0f, 0.15f);
        row.heading = RowText("Heading", go.transform, 0.15f, 0.7f);
        row.score = RowText("Score", go.transform, 0.7f, 1.0f);
        row.rectTransform = Rect(go);
        return go;
    }

    private static TextMeshProUGUI RowText(string name, Transform parent, float from, float to)
    {
        var text = Text(name, parent, "--", 30.0f);
        var rect = Rect(text);
        rect.anchorMin = new Vector2(from, 0.0f);
        rect.anchorMax = new Vector2(to, 1.0f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        return text;
    }

    /// <summary>
    /// A ScoreUI with its header, rows, spinner, failure message and scroll frames. With portrait
    /// set it has two frames, index 0 for landscape and 1 for portrait (frame and buttons named
    /// with a "Portrait" prefix); otherwise one. Buttons: ScrollUpButton, ScrollDownButton,
    /// ScrollHomeButton. The frames start shown, so their ButtonUIs wake with the ScoreUI: every
    /// fill disables the buttons of both frames.
    /// </summary>
    public static ScoreUI Scores(string name, Transform parent, bool portrait)
    {
        var go = Node(name, parent, false);
        Fill(go);
        var ui = go.AddComponent<ScoreUI>();

        var header = Node("ScoreHeader", go.transform);
        TopRow(header).sizeDelta = new Vector2(0.0f, 48.0f);
        RowText("RankTitle", header.transform, 0.0f, 0.15f).text = "Rank";
        ui.rowTitle = RowText("RowTitle", header.transform, 0.15f, 0.7f);
        ui.rowTitle.text = "Date";
        RowText("ScoreTitle", header.transform, 0.7f, 1.0f).text = "Score";

        var rows = Node("ScoreRows", go.transform);
        TopRow(rows).anchoredPosition = new Vector2(0.0f, -56.0f);
        ui.rowRoot = rows.transform;
        ui.rowPrefab = ScoreRowPrefab();
        ui.rowCount = Scoreboard.PageSize;
        ui.rowHeight = 52.0f;

        var spinner = Node("LoadingSpinner", go.transform, false);
        Place(spinner, 0.0f, -200.0f, 96.0f, 96.0f);
        var spinnerUI = spinner.AddComponent<SpinnerUI>();
        spinnerUI.spinner = Rect(Image("SpinnerIcon", spinner.transform, "Spinner"));
        spinnerUI.speed = -270.0f;
        ui.loadingSpinner = spinner;
        ui.loadingFailed = Text("LoadingFailed", go.transform, "Could not reach the score server.\nPlease try again later.", 36.0f, false).gameObject;
        Place(ui.loadingFailed, 0.0f, -200.0f, 900.0f, 120.0f);

        int frames = portrait ? 2 : 1;
        ui.scrollFrame = new GameObject[frames];
        ui.scrollUp = new ButtonUI[frames];
        ui.scrollDown = new ButtonUI[frames];
        for (int i = 0; i < frames; i++)
        {
            string prefix = i == 0 ? "" : "Portrait";
            var frame = Node(prefix + "ScrollFrame", go.transform);
            bool tall = i == 1;
            Place(frame, tall ? 0.0f : 560.0f, tall ? -520.0f : -230.0f, tall ? 480.0f : 120.0f, tall ? 120.0f : 400.0f);
            ui.scrollUp[i] = StyledButton(prefix + "ScrollUpButton", frame.transform, null, ui.ScrollGlobalUp);
            ui.scrollDown[i] = StyledButton(prefix + "ScrollDownButton", frame.transform, null, ui.ScrollGlobalDown);
            var home = Button(prefix + "ScrollHomeButton", frame.transform, null, ui.ScrollHome);
            Place(ui.scrollUp[i], tall ? -150.0f : 0.0f, tall ? 0.0f : 130.0f, 96.0f, 96.0f);
            Place(home, 0.0f, 0.0f, 96.0f, 96.0f);
            Place(ui.scrollDown[i], tall ? 150.0f : 0.0f, tall ? 0.0f : -130.0f, 96.0f, 96.0f);
            ui.scrollFrame[i] = frame;
        }

        ui.rowOdd = new Color(1.0f, 0.96f, 0.86f, 1.0f);
        ui.rowEven = new Color(0.96f, 0.9f, 0.76f, 1.0f);
        ui.rowCurrent = new Color(1.0f, 0.8f, 0.3f, 1.0f);
        ui.scoreTop = new Color(0.7f, 0.35f, 0.05f, 1.0f);
        ui.scoreCurrent = new Color(0.5f, 0.1f, 0.0f, 1.0f);
        ui.scoreNormal = Ink;
        ui.scoreEmpty = Faded;
        go.SetActive(true);
        return ui;
    }

    /// <summary>
    /// One achievement row (icon, title, description, unlock date, progress bar), the prefab
    /// AchievementUI clones.
    /// </summary>
    public static GameObject AchievementRowPrefab()
    {
        var go = Prefab("AchievementRow");
        TopRow(go);
        var row = go.AddComponent<AchievementRowUI>();
        row.background = go.AddComponent<Image>();
        row.background.sprite = Sprite("AchievementRow");
        row.icon = Image("AchievementIcon", go.transform, "AchievementLocked");
        Place(row.icon, -470.0f, 0.0f, 36.0f, 36.0f);
        row.title = Text("AchievementTitle", go.transform, "", 28.0f);
        Place(row.title, -310.0f, 0.0f, 280.0f, 36.0f);
        row.description = Text("AchievementDescription", go.transform, "", 22.0f);
        Place(row.description, 60.0f, 0.0f, 460.0f, 36.0f);
        row.date = Text("AchievementDate", go.transform, "", 22.0f);
        Place(row.date, 390.0f, 0.0f, 200.0f, 36.0f);
        row.progressFrame = Image("ProgressBar", go.transform, "ProgressBar");
        Place(row.progressFrame, 390.0f, 0.0f, 200.0f, 28.0f);
        row.progressFill = Filled("ProgressFill", row.progressFrame.transform, "ProgressFill", Highlight);
        Fill(row.progressFill.gameObject, 3.0f);
        row.progressText = Text("ProgressText", row.progressFrame.transform, "", 22.0f);
        Fill(row.progressText.gameObject);
        row.hasImage = true;
        return go;
    }
}
