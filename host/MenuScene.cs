// Part of the start, which does Unity's part: builds the "Menu" scene in code, the menu World with
// MainMenuUI over it: title, main buttons, the settings, progress, nut-o-pedia and credits pages,
// the name, share, reset and info popups, the achievement definitions, the back action and the fade.
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

public static class MenuScene
{
    public static MainMenuUI Build()
    {
        // The menu World is built first so that WorldScene.Canvas exists as the parent of the
        // MainMenu node.
        var world = WorldScene.Build(WorldType.Menu);
        var go = Ui.Node("MainMenu", WorldScene.Canvas, false);
        Ui.Fill(go);
        Ui.Source(go, "PageTurn", 0.3f);
        // Components are filled while the node is still off and switched on by SetActive(true) at
        // the end, so MainMenuUI sees every field when Unity activates it.
        var menu = go.AddComponent<MainMenuUI>();
        menu.world = world;
        // The achievement definitions live on their own node under MainMenu.
        menu.achievements = Achievements(go.transform);
        BuildTitle(menu, go.transform);
        // BuildPages must run before BuildPopups. BuildPopups writes menu.settings.resetPopup, and
        // menu.settings is only set inside BuildPages, so swapping the two calls would dereference
        // a null settings reference.
        BuildPages(menu, world, go.transform);
        BuildPopups(menu, go.transform);
        // The back action is bound to the Escape key. An InputAction created this way starts
        // disabled and is not enabled here.
        menu.backAction = new InputAction("Back", "<Keyboard>/escape");
        // The black fade image is the last child added under MainMenu, so UGUI draws it above the
        // title, pages and popups.
        menu.fadeImage = Ui.Image("FadeImage", go.transform, null, Color.black, false);
        Ui.Fill(menu.fadeImage.gameObject);
        go.SetActive(true);
        return menu;
    }

    private static void BuildTitle(MainMenuUI menu, Transform parent)
    {
        menu.titlePosition = new Vector2(-40.0f, -160.0f);
        menu.pageTitleOffset = new Vector2(-80.0f, 20.0f);
        menu.topButtonsPosition = 40.0f;
        menu.pageTime = 0.3f;

        // The scene is laid out in landscape: MainMenuUI only moves things when the orientation flips.
        menu.title = Ui.Node("Title", parent);
        var title = Ui.Track(Ui.TopRow(menu.title));
        title.sizeDelta = new Vector2(0.0f, 260.0f);
        // The y position is the sum of the two x components: -40 + -80 = -120.
        title.anchoredPosition = new Vector2(0.0f, menu.titlePosition.x + menu.pageTitleOffset.x);
        Ui.Place(Ui.Image("TitleLogo", menu.title.transform, "TitleLogo"), 0.0f, -130.0f, 900.0f, 240.0f);

        menu.version = Ui.Text("VersionLabel", parent, "", 24.0f);
        var version = Ui.Rect(menu.version);
        // Anchor and pivot are both the bottom-right corner, so the 200×40 label sits 20 in from
        // the right and 20 up.
        version.anchorMin = version.anchorMax = version.pivot = new Vector2(1.0f, 0.0f);
        version.anchoredPosition = new Vector2(-20.0f, 20.0f);
        version.sizeDelta = new Vector2(200.0f, 40.0f);

        menu.topButtons = Ui.Node("TopButtons", parent);
        var top = Ui.Track(Ui.TopRow(menu.topButtons));
        top.sizeDelta = new Vector2(0.0f, 120.0f);
        // topButtonsPosition is negated because UI y grows upward: 40 means 40 units down from the
        // top edge.
        top.anchoredPosition = new Vector2(0.0f, -menu.topButtonsPosition);
        // Credits is anchored to the left edge 80 inward, and Settings to the right edge 80
        // inward.
        Edge(Ui.Button("CreditsButton", menu.topButtons.transform, null, menu.ButtonCredits), 0.0f, 80.0f);
        Edge(Ui.Button("SettingsButton", menu.topButtons.transform, null, menu.ButtonSettings), 1.0f, -80.0f);

        menu.buttons = Ui.Node("MainButtons", parent);
        Ui.Place(menu.buttons, 0.0f, -140.0f, 600.0f, 560.0f);
        var main = menu.buttons.transform;
        // Play is taller (120) than the others (110). The centres at 210, 70, -60 and -190 leave
        // 140, 130 and 130 between them.
        Ui.Place(Ui.Button("PlayButton", main, "Play", menu.ButtonPlay), 0.0f, 210.0f, 520.0f, 120.0f);
        Ui.Place(Ui.Button("ProgressButton", main, "Progress", menu.ButtonProgress), 0.0f, 70.0f, 520.0f, 110.0f);
        Ui.Place(Ui.Button("NutopediaButton", main, "Nut-o-pedia", menu.ButtonNutopedia), 0.0f, -60.0f, 520.0f, 110.0f);
        // The quit button is kept as a GameObject so MainMenuUI can show or hide it as a whole.
        menu.quitButton = Ui.Button("QuitButton", main, "Quit", menu.ButtonQuit).gameObject;
        Ui.Place(menu.quitButton, 0.0f, -190.0f, 520.0f, 110.0f);
    }

    /// <summary>Anchors a top button to the left (0) or right (1) edge of its row.</summary>
    private static void Edge(Component button, float side, float x)
    {
        // Side becomes the anchor's x (0 left, 1 right), with the anchor's y at the row's vertical
        // middle; x is then the offset from that edge.
        var rect = Ui.Place(button, x, 0.0f, 110.0f, 110.0f);
        rect.anchorMin = rect.anchorMax = new Vector2(side, 0.5f);
    }

    private static void BuildPages(MainMenuUI menu, World world, Transform parent)
    {
        // Index 0 is the square page (credits, nut-o-pedia); settings and progress take 1 in
        // landscape and 2 in portrait.
        menu.pageBackgrounds = Ui.Sprites("PageSquare", "PageWide", "PageTall");
        // These sizes are parallel to pageBackgrounds. Index 0, 1040×820, is the size the Pages
        // image is first placed at below.
        menu.pageSizes = new[] { new Vector2(1040.0f, 820.0f), new Vector2(1700.0f, 820.0f), new Vector2(1040.0f, 1500.0f) };

        // Starts with the square background; MainMenuUI swaps background and size per page from
        // the two arrays above.
        menu.pages = Ui.Image("Pages", parent, "PageSquare", false);
        var pages = menu.pages.transform;
        Ui.Track(Ui.Place(menu.pages, 0.0f, -80.0f, 1040.0f, 820.0f));
        menu.subTitleText = Ui.Text("SubTitle", pages, "", 56.0f);
        // The subtitle spans an 80-high row at the top of the page frame.
        Ui.TopRow(menu.subTitleText.gameObject).sizeDelta = new Vector2(0.0f, 80.0f);
        var back = Ui.Rect(Ui.Button("BackButton", pages, "Back", menu.ButtonBack));
        // The back button is anchored to the pages' top-left corner, centred 110 in and 50 down.
        back.anchorMin = back.anchorMax = new Vector2(0.0f, 1.0f);
        back.anchoredPosition = new Vector2(110.0f, -50.0f);
        back.sizeDelta = new Vector2(180.0f, 80.0f);

        // All four pages are children of the same Pages frame. MenuScene.BuildPopups later reads
        // menu.settings from here.
        menu.settings = Settings(world, pages);
        menu.progress = Progress(pages);
        menu.nutopedia = Nutopedia(pages);
        menu.credits = Credits(menu, pages);
    }

    private static GameObject Page(string name, Transform parent)
    {
        var go = Ui.Node(name, parent, false);
        // Each page fills the frame but leaves its top 100 units free for the subtitle and back
        // button.
        Ui.Fill(go).offsetMax = new Vector2(0.0f, -100.0f);
        Ui.Source(go, "TabTurn", 0.2f);
        return go;
    }

    private static RectTransform Panel(string name, Transform parent)
    {
        return Ui.Track(Ui.Rect(Ui.Node(name, parent)));
    }

    /// <summary>Places a settings control in its row, with its title on the left; returns the title.</summary>
    private static TextMeshProUGUI Row(Component control, string title, float y)
    {
        // The title is named after the control, so "ThemeDropdown" gives "ThemeDropdownTitle". It
        // is put under the control's parent, so the control must already be parented when Row is
        // called.
        var text = Ui.Text(control.name + "Title", control.transform.parent, title, 34.0f);
        // Title on the left at x -200, control on the right at x 160, both on the same y.
        Ui.Place(text, -200.0f, y, 300.0f, 70.0f);
        Ui.Place(control, 160.0f, y, 360.0f, 70.0f);
        return text;
    }

    private static void Place(RectTransform rect, Vector2 position, Vector2 size)
    {
        // Sets position and size directly and keeps whatever anchors the rect already has.
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
    }

    private static SettingsUI Settings(World world, Transform parent)
    {
        var go = Page("SettingsPage", parent);
        var ui = go.AddComponent<SettingsUI>();
        ui.world = world;
        ui.rowHeight = 90.0f;
        ui.mobileOffset = -40.0f;
        ui.labelEnabled = Ui.Ink;
        ui.labelDisabled = Ui.Faded;
        // Index 0 landscape: graphics left, sound right, player row below; 1 portrait: stacked.
        ui.leftPositions = new[] { new Vector2(-400.0f, 120.0f), new Vector2(0.0f, 300.0f) };
        ui.leftSizes = new[] { new Vector2(760.0f, 380.0f), new Vector2(900.0f, 380.0f) };
        ui.rightPositions = new[] { new Vector2(400.0f, 120.0f), new Vector2(0.0f, -60.0f) };
        ui.rightSizes = new[] { new Vector2(760.0f, 380.0f), new Vector2(900.0f, 200.0f) };
        ui.namePositions = new[] { new Vector2(0.0f, -230.0f), new Vector2(0.0f, -380.0f) };
        ui.nameSizes = new[] { new Vector2(760.0f, 180.0f), new Vector2(900.0f, 180.0f) };

        ui.settingsLeft = Panel("SettingsLeft", go.transform);
        ui.settingsRight = Panel("SettingsRight", go.transform);
        ui.settingsName = Panel("SettingsName", go.transform);
        // The panels start at index 0, the landscape layout, like the rest of the scene.
        Place(ui.settingsLeft, ui.leftPositions[0], ui.leftSizes[0]);
        Place(ui.settingsRight, ui.rightPositions[0], ui.rightSizes[0]);
        Place(ui.settingsName, ui.namePositions[0], ui.nameSizes[0]);
        ui.verticalSeparator = Ui.Rect(Ui.Image("SettingsSeparator", go.transform, "Separator"));
        // The separator is centred at y 120 and is 360 high, lining up with the left and right
        // panels (y 120, 380 high) in landscape.
        Ui.Track(Ui.Place(ui.verticalSeparator, 0.0f, 120.0f, 8.0f, 360.0f));

        var left = ui.settingsLeft.transform;
        // The theme dropdown is created with no options; only the quality and sound lists are
        // filled here.
        Row(ui.theme = Ui.Dropdown("ThemeDropdown", left, new string[0], ui.MenuTheme), "Theme", 135.0f);
        Row(ui.quality = Ui.Dropdown("QualityDropdown", left, new[] { "Very Low", "Low", "Medium", "High" }, ui.MenuQuality), "Quality", 45.0f);
        // Row returns the title text, and keeping it as weatherLabel lets SettingsUI recolour that
        // label (labelEnabled / labelDisabled).
        ui.weatherLabel = Row(ui.weather = Ui.Toggle("WeatherToggle", left, null, true, ui.ToggleWeather), "Weather", -45.0f);
        // The fullscreen toggle gets its own full-size row node. Row parents the title to the
        // control's parent, so both end up under FullscreenRow and can be switched off as one.
        ui.fullscreenRow = Ui.Node("FullscreenRow", left);
        Ui.Fill(ui.fullscreenRow);
        Row(ui.fullscreen = Ui.Toggle("FullscreenToggle", ui.fullscreenRow.transform, null, true, ui.ToggleFullscreen), "Full Screen", -135.0f);

        var right = ui.settingsRight.transform;
        // The option order Off, Minimal, Full matches the three sound icons GameUI cycles through.
        Row(ui.sound = Ui.Dropdown("SoundDropdown", right, new[] { "Off", "Minimal", "Full" }, ui.MenuSound), "Sound", 45.0f);
        Row(ui.soundMusic = Ui.Toggle("MusicToggle", right, null, true, ui.ToggleMusic), "Music", -45.0f);

        var player = ui.settingsName.transform;
        Row(ui.nameEdit = Ui.Input("NameInput", player, ui.InputName), "Name", 45.0f);
        ui.nameText = Ui.Text("NameText", player, "", 34.0f, false);
        // The name text sits exactly over the input field's slot (160, 45) and starts off, so
        // SettingsUI can show one or the other.
        Ui.Place(ui.nameText, 160.0f, 45.0f, 360.0f, 70.0f);
        ui.nameIcon = Ui.Image("NameIcon", player, "PlatformLocal", false);
        Ui.Place(ui.nameIcon, -30.0f, 45.0f, 64.0f, 64.0f);
        Row(ui.shareScores = Ui.Toggle("ShareToggle", player, null, false, ui.ToggleSharing), "Share Scores", -45.0f);
        // The icon order (local, Google Play Games, Game Center) matches the order of
        // menu.shareDescriptions.
        ui.platformIcons = Ui.Sprites("PlatformLocal", "PlatformPlayStore", "PlatformGameCenter");
        return ui;
    }

    /// <summary>A row of tab buttons named PREFIX + label + "Tab", each selecting its page.</summary>
    private static ButtonUI[] Tabs(Transform parent, string prefix, Action<int> select, params string[] labels)
    {
        var tabs = new ButtonUI[labels.Length];
        var row = Ui.Node(prefix + "Tabs", parent);
        Ui.TopRow(row).sizeDelta = new Vector2(0.0f, 90.0f);
        for (int i = 0; i < labels.Length; i++)
        {
            // Copies the loop index. The lambda would otherwise capture the single loop variable
            // i, which is labels.Length once the loop ends, so every tab would select that
            // out-of-range page.
            int page = i;
            tabs[i] = Ui.StyledButton(prefix + labels[i] + "Tab", row.transform, labels[i], () => select(page));
            // Tabs are centred on the row 330 apart: with three labels, x = (i - 1)·330 gives
            // -330, 0 and 330.
            Ui.Place(tabs[i], (i - (labels.Length - 1) * 0.5f) * 330.0f, -45.0f, 310.0f, 80.0f);
        }
        return tabs;
    }

    private static ProgressUI Progress(Transform parent)
    {
        var go = Page("ProgressPage", parent);
        var ui = go.AddComponent<ProgressUI>();
        // An empty prefix gives tab names such as "AchievementsTab". The tab order is the page
        // index passed to ui.SetPage.
        ui.tabs = Tabs(go.transform, "", ui.SetPage, "Achievements", "Scores", "Global");

        var list = Ui.Node("AchievementsView", go.transform);
        // The achievement list fills the page except 20 on the right and 100 at the top for the
        // tab row.
        Ui.Fill(list).offsetMax = new Vector2(-20.0f, -100.0f);
        ui.achievements = list.AddComponent<AchievementUI>();
        ui.achievements.scrollRect = list.AddComponent<ScrollRect>();
        ui.achievements.scrollContents = Ui.Node("AchievementList", list.transform);
        Ui.TopRow(ui.achievements.scrollContents);
        ui.achievements.rowPrefab = Ui.AchievementRowPrefab();
        ui.achievements.rowHeight = 40.0f;

        // The score area's insets: index 0 landscape, 1 portrait; the local page leaves room for
        // the stats, the global page for the scroll buttons.
        ui.scoreFrame = Ui.Track(Ui.Fill(Ui.Node("ScoreArea", go.transform)));
        // In portrait the local area's bottom inset grows from 40 to 420, leaving space below it
        // for the stats columns at y -400.
        ui.localSizeMin = new[] { new Vector2(40.0f, 40.0f), new Vector2(40.0f, 420.0f) };
        // In landscape the local area stops 640 short of the right edge, which is where the stats
        // columns sit at x 560.
        ui.localSizeMax = new[] { new Vector2(-640.0f, -100.0f), new Vector2(-40.0f, -100.0f) };
        ui.globalSizeMin = new[] { new Vector2(40.0f, 40.0f), new Vector2(40.0f, 180.0f) };
        ui.globalSizeMax = new[] { new Vector2(-200.0f, -100.0f), new Vector2(-40.0f, -100.0f) };
        ui.scores = Ui.Scores("ScoresView", ui.scoreFrame, true);

        var stats = Ui.Node("StatsView", go.transform);
        Ui.Fill(stats);
        ui.stats = stats.AddComponent<StatsUI>();
        ui.stats.leftPositions = new[] { new Vector2(560.0f, 120.0f), new Vector2(-230.0f, -400.0f) };
        ui.stats.rightPositions = new[] { new Vector2(560.0f, -140.0f), new Vector2(230.0f, -400.0f) };
        ui.stats.statsText = new TextMeshProUGUI[2];
        // Each column's value text is returned through out into statsText, index 0 left and 1
        // right. The columns are first placed at index 0, the landscape layout.
        ui.stats.statsLeft = StatsColumn("StatsLeft", stats.transform, "Games\nLongest", ui.stats.leftPositions[0], out ui.stats.statsText[0]);
        ui.stats.statsRight = StatsColumn("StatsRight", stats.transform, "Nuts\nHits\nBounces", ui.stats.rightPositions[0], out ui.stats.statsText[1]);
        return ui;
    }

    private static RectTransform StatsColumn(string name, Transform parent, string labels, Vector2 position, out TextMeshProUGUI values)
    {
        var column = Ui.Node(name, parent);
        // The labels are one per line. The value text starts empty and is filled by StatsUI, so
        // its line count must follow the labels.
        Ui.Place(Ui.Text(name + "Labels", column.transform, labels, 32.0f), -90.0f, 0.0f, 200.0f, 200.0f);
        values = Ui.Text(name + "Values", column.transform, "", 32.0f);
        Ui.Place(values, 110.0f, 0.0f, 200.0f, 200.0f);
        // Inside the 400×200 column, the labels sit at x -90 and the values at x 110.
        return Ui.Track(Ui.Place(column, position.x, position.y, 400.0f, 200.0f));
    }

    private static NutopediaUI Nutopedia(Transform parent)
    {
        var go = Page("NutopediaPage", parent);
        var ui = go.AddComponent<NutopediaUI>();
        // The tab order Nuts, Critters, Powerups is the order of the three entry arrays below.
        ui.tabs = Tabs(go.transform, "", ui.SetPage, "Nuts", "Critters", "Powerups");
        ui.left = Ui.StyledButton("PrevButton", go.transform, null, ui.ButtonPrev);
        Ui.Place(ui.left, -440.0f, -40.0f, 100.0f, 100.0f);
        ui.right = Ui.StyledButton("NextButton", go.transform, null, ui.ButtonNext);
        Ui.Place(ui.right, 440.0f, -40.0f, 100.0f, 100.0f);
        ui.entryImage = Ui.Image("EntryImage", go.transform, null);
        Ui.Place(ui.entryImage, -230.0f, 40.0f, 220.0f, 220.0f);
        ui.entryName = Ui.Text("EntryName", go.transform, "", 48.0f);
        Ui.Place(ui.entryName, 130.0f, 120.0f, 440.0f, 70.0f);
        ui.entryDescription = Ui.Text("EntryDescription", go.transform, "", 30.0f);
        Ui.Place(ui.entryDescription, 130.0f, 0.0f, 440.0f, 180.0f);

        ui.nuts = new[]
        {
            Entry("Acorn", "The everyday nut: light, quick and bouncy. Knocks out whatever it hits."),
            Entry("Walnut", "Hard as a rock: where it lands it leaves a wall that stops critters in their tracks."),
            Entry("Coconut", "Heavy and juicy: it splits where it lands and leaves a puddle that slows critters down."),
            Entry("Pistachio", "Small but fiery: it explodes when it lands and knocks out every critter nearby."),
        };
        ui.critters = new[]
        {
            Entry("Chicken", "A bird that cannot fly. Catch it between two walls for a sandwich."),
            Entry("Fox", "The fastest walker, and worth two points: don't let it get away."),
            Entry("Mole", "Slow and short-sighted, it trundles along the grass."),
            Entry("Squirrel", "Quick and nimble; some drop in by parachute."),
            Entry("Hare", "Hops across the field at a good pace, for two points."),
            Entry("Armadillo", "Curls up into a ball and rolls across the field."),
            Entry("Crow", "The bonus flier: it crosses the sky for extra points."),
            Entry("Frog", "Jumps in great leaps; hit it in mid-air."),
        };
        ui.powerups = new[]
        {
            Entry("Extra Life", "Floats down by parachute: hit it for one more heart."),
            Entry("Kill-All", "Hit it and every critter on the field is knocked out."),
            Entry("Clock", "Hit it to stop time: critters freeze while the clock runs down."),
        };
        // Preview and indicator slots are sized for the longest list: max(4, 8, 3) = 8.
        int count = Mathf.Max(ui.nuts.Length, Mathf.Max(ui.critters.Length, ui.powerups.Length));

        var strip = Ui.Node("PreviewStrip", go.transform);
        ui.previewFrame = Ui.Place(strip, 0.0f, -300.0f, 0.0f, 160.0f);
        var dots = Ui.Node("Indicators", go.transform);
        Ui.Place(dots, 0.0f, -380.0f, 600.0f, 30.0f);
        ui.previews = new Image[count];
        ui.selections = new Image[count];
        for (int i = 0; i < count; i++)
        {
            ui.previews[i] = Ui.Image("Preview" + i, strip.transform, null);
            ui.selections[i] = Ui.Image("Indicator" + i, dots.transform, "Indicator");
            // The dots are centred 40 apart: with 8 slots, x = (i - 3.5)·40 runs from -140 to 140.
            Ui.Place(ui.selections[i], (i - (count - 1) * 0.5f) * 40.0f, 0.0f, 24.0f, 24.0f);
        }
        ui.unselected = new Color(1.0f, 1.0f, 1.0f, 0.6f);
        ui.selected = Ui.White;
        ui.previewSize = new Vector3(90.0f, 120.0f, 110.0f);
        ui.previewOffset = new Vector2(-120.0f, 0.0f);
        ui.indicatorUnselected = Ui.Faded;
        ui.indicatorSelected = Ui.Highlight;
        return ui;
    }

    private static NutopediaEntry Entry(string name, string description)
    {
        // Spaces and hyphens are removed to get the sprite stem: "Extra Life" gives
        // "ExtraLifePicture" and "ExtraLifePreview", and "Kill-All" gives "KillAll…".
        string art = name.Replace(" ", "").Replace("-", "");
        return new NutopediaEntry { name = name, description = description, image = Ui.Sprite(art + "Picture"), preview = Ui.Sprite(art + "Preview") };
    }

    private static CreditsUI Credits(MainMenuUI menu, Transform parent)
    {
        var go = Page("CreditsPage", parent);
        var ui = go.AddComponent<CreditsUI>();
        // The "Credits" prefix gives tab names such as "CreditsGameTab", distinct from the other
        // pages' tabs.
        ui.tabs = Tabs(go.transform, "Credits", ui.SetPage, "Game", "Art", "Thanks");
        // The page order matches the tab labels, since a tab's index selects the page with the
        // same index.
        ui.pages = new[]
        {
            CreditsPage("CreditsGamePage", go.transform, "Design and code\nExample Studio"),
            CreditsPage("CreditsArtPage", go.transform, "Art and animation\nExample Studio\n\nMusic and sound\nExample Studio"),
            CreditsPage("CreditsThanksPage", go.transform, "Thanks to\nfamily, friends and every play tester"),
        };
        // These two buttons call MainMenuUI handlers, which is why the menu is passed in.
        Ui.Place(Ui.Button("InstagramButton", go.transform, "Instagram", menu.ButtonInstagram), -200.0f, -260.0f, 340.0f, 90.0f);
        Ui.Place(Ui.Button("WebButton", go.transform, "Website", menu.ButtonWeb), 200.0f, -260.0f, 340.0f, 90.0f);
        return ui;
    }

    private static GameObject CreditsPage(string name, Transform parent, string text)
    {
        // Each credits page starts off and CreditsUI switches between them; the text fills the
        // page.
        var page = Ui.Node(name, parent, false);
        Ui.Place(page, 0.0f, 20.0f, 960.0f, 420.0f);
        Ui.Fill(Ui.Text(name + "Text", page.transform, text, 36.0f).gameObject);
        return page;
    }

    private static GameObject Popup(string name, Transform parent, string text, float height)
    {
        var go = Ui.Node(name, parent, false);
        // A half-black shade covers the whole screen behind the box.
        Ui.Fill(Ui.Image(name + "Shade", go.transform, null, new Color(0.0f, 0.0f, 0.0f, 0.5f)).gameObject);
        Ui.Place(Ui.Image(name + "Background", go.transform, "PopupBackground"), 0.0f, 0.0f, 1000.0f, height);
        // The text sits near the top of the box at y = height/2 - 120; for the 560-high name popup
        // that is 160.
        Ui.Place(Ui.Text(name + "Text", go.transform, text, 36.0f), 0.0f, height * 0.5f - 120.0f, 880.0f, 160.0f);
        return go;
    }

    private static void BuildPopups(MainMenuUI menu, Transform parent)
    {
        menu.namePopup = Popup("NamePopup", parent, "Welcome! What should we call you?", 560.0f);
        var name = menu.namePopup.transform;
        // The name field is passed null, so it has no edit callback; only the OK button is wired.
        menu.nameField = Ui.Input("NameField", name, null);
        Ui.Place(menu.nameField, 0.0f, 20.0f, 700.0f, 80.0f);
        menu.nameShareToggle = Ui.Toggle("NameShareToggle", name, "Share my scores on the global board", false, null);
        Ui.Place(menu.nameShareToggle, 0.0f, -80.0f, 700.0f, 70.0f);
        Ui.Place(Ui.Button("NameOkButton", name, "OK", menu.ButtonName), 0.0f, -200.0f, 300.0f, 90.0f);

        menu.sharePopup = Popup("SharePopup", parent, "Share your scores?", 520.0f);
        menu.shareField = Ui.Text("ShareDescription", menu.sharePopup.transform, "", 30.0f);
        Ui.Place(menu.shareField, 0.0f, 0.0f, 880.0f, 160.0f);
        // Yes and No sit at x ±180, 160 below the centre; YesNo places them the same way in every
        // popup.
        YesNo(menu.sharePopup.transform, "ShareYesButton", menu.ButtonShareYes, "ShareNoButton", menu.ButtonShareNo);
        // Indexed like SettingsUI.platformIcons: local, Google Play Games, Game Center.
        menu.shareDescriptions = new[]
        {
            "Your best scores go on the global board under your name. You can change this in Settings.",
            "Your best scores go on the global board under your Google Play Games name.",
            "Your best scores go on the global board under your Game Center name.",
        };

        menu.resetPopup = Popup("ResetPopup", parent, "Scores are no longer shared. Also delete your scores from the global board?", 480.0f);
        YesNo(menu.resetPopup.transform, "ResetYesButton", menu.ButtonReset, "ResetNoButton", menu.ButtonNoReset);
        // The settings page holds the same reset popup object, so both it and the menu refer to
        // one instance.
        menu.settings.resetPopup = menu.resetPopup;

        menu.infoPopup = Popup("InfoPopup", parent, "What's new: global scores, the Nut-o-pedia and new themes. Choose a theme in Settings!", 480.0f);
        Ui.Place(Ui.Button("InfoOkayButton", menu.infoPopup.transform, "Okay", menu.ButtonInfoOkay), 0.0f, -150.0f, 300.0f, 90.0f);
    }

    private static void YesNo(Transform parent, string yes, Action onYes, string no, Action onNo)
    {
        Ui.Place(Ui.Button(yes, parent, "Yes", onYes), -180.0f, -160.0f, 300.0f, 90.0f);
        Ui.Place(Ui.Button(no, parent, "No", onNo), 180.0f, -160.0f, 300.0f, 90.0f);
    }

    private static AchievementConfig Achievements(Transform parent)
    {
        var config = Ui.Node("AchievementConfig", parent).AddComponent<AchievementConfig>();
        // increments is 1 for one-off goals and the target count for counted ones, such as 100
        // nuts fired for Slinger.
        config.achievements = new[]
        {
            Achievement(AchievementType.ThatsNuts, "That's Nuts!", "Play your first game.", 1, new Color(0.55f, 0.35f, 0.15f)),
            Achievement(AchievementType.Score100, "Century", "Score 100 points in one game.", 1, new Color(0.8f, 0.5f, 0.2f)),
            Achievement(AchievementType.Score200, "Double Century", "Score 200 points in one game.", 1, new Color(0.75f, 0.75f, 0.8f)),
            Achievement(AchievementType.Score500, "Nut Master", "Score 500 points in one game.", 1, new Color(1.0f, 0.8f, 0.2f)),
            Achievement(AchievementType.Slinger, "Slinger", "Fire 100 nuts.", 100, new Color(0.4f, 0.6f, 0.3f)),
            Achievement(AchievementType.Nutty, "Nutty", "Fire 1,000 nuts.", 1000, new Color(0.3f, 0.5f, 0.2f)),
            Achievement(AchievementType.SharpShooter, "Sharp Shooter", "Hit 10 parachuting critters.", 10, new Color(0.3f, 0.5f, 0.8f)),
            Achievement(AchievementType.AntiAir, "Anti-Air", "Hit 100 parachuting critters.", 100, new Color(0.2f, 0.3f, 0.7f)),
            Achievement(AchievementType.HotPotato, "Hot Potato", "Knock out 6 critters with one bouncing nut.", 1, new Color(0.9f, 0.4f, 0.1f)),
            Achievement(AchievementType.BigBoom, "Big Boom", "Knock out 5 critters with one explosion.", 1, new Color(0.9f, 0.2f, 0.1f)),
            Achievement(AchievementType.ChickenSandwich, "Chicken Sandwich", "Catch a bird between two walls.", 1, new Color(0.95f, 0.85f, 0.5f)),
            Achievement(AchievementType.Sluggish, "Sluggish", "Keep a critter slowed for 15 seconds.", 1, new Color(0.4f, 0.7f, 0.4f)),
            Achievement(AchievementType.Overkill, "Overkill", "Use a kill-all on a single critter.", 1, new Color(0.6f, 0.1f, 0.3f)),
            Achievement(AchievementType.Robust, "Robust", "Have 6 lives at once.", 1, new Color(0.9f, 0.3f, 0.4f)),
            Achievement(AchievementType.Timelord, "Timelord", "Stop time for 30 seconds in one game.", 1, new Color(0.5f, 0.3f, 0.8f)),
            Achievement(AchievementType.Stylist, "Stylist", "Play a game with a theme other than Classic.", 1, new Color(0.8f, 0.4f, 0.8f)),
        };
        return config;
    }

    private static AchievementDefinition Achievement(AchievementType type, string title, string description, int increments, Color color)
    {
        // The enum member's name feeds the sprite name and both platform ids. ThatsNuts gives
        // "AchievementThatsNuts", "android.ThatsNuts" and "ios.ThatsNuts", so renaming a member
        // changes all three.
        string id = type.ToString();
        return new AchievementDefinition
        {
            title = title,
            description = description,
            imageComplete = Ui.Sprite("Achievement" + id),
            imageIncomplete = Ui.Sprite("AchievementLocked"),
            color = color,
            android = "android." + id,
            ios = "ios." + id,
            increments = increments,
        };
    }
}
