// Part of the start, which does Unity's part: the "Game" and "Tutorial" scenes, built in code as
// their scene files would hold them — the shared world, GameUI with its HUD, pause and game-over
// panels, the achievement popup, and (Tutorial) the scripted Tutorial with its texts and buttons.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class GameScene
{
    /// <summary>
    /// Step texts, one per tutorial step. This array, _tutorialHints and _tutorialImages are
    /// parallel and indexed by step, so all three must keep the same length and order (ten entries
    /// each). BuildTutorial sizes stateArrows from this array's length and indexes it with
    /// TutorialState values, so the step order has to line up with those enum values.
    /// </summary>
    private static readonly string[] _tutorialTexts =
    {
        "Hold the mouse button (or Space) to pull the slingshot, then let go to fire. Land a nut past the arrow!",
        "A critter is parachuting in! Hit it before it gets away.",
        "Critters walk across the field. Stop this one before it reaches the other side!",
        "Some critters run. Aim a little ahead of them!",
        "Your nuts wait in the queue at the top. Fire this acorn to bring up the next nut.",
        "Coconuts leave a puddle that slows critters down. Land it in front of the critter!",
        "Walnuts raise a wall that stops critters. Block this one!",
        "Pistachios explode! Catch all three critters in one blast.",
        "Powerups fall by parachute. Shoot this one to collect an extra life!",
        "Well done! You are ready to play."
    };

    /// <summary>
    /// One hint per step, in the same order as the texts. The auto flag is only stored here and is
    /// read by Tutorial. The last step has an empty hint string.
    /// </summary>
    private static readonly HintInfo[] _tutorialHints =
    {
        new HintInfo { auto = true, hint = "Pull longer for a farther shot: the nut must land past the arrow." },
        new HintInfo { auto = true, hint = "Follow the aim guide and hit the falling critter." },
        new HintInfo { auto = false, hint = "Missed! Each critter that escapes costs a life. Try again." },
        new HintInfo { auto = false, hint = "Too quick? Fire a little ahead of the runner." },
        new HintInfo { auto = true, hint = "Pull and let go to fire the acorn." },
        new HintInfo { auto = true, hint = "Fire the coconut in front of the critter's path." },
        new HintInfo { auto = true, hint = "Fire the walnut in front of the critter's path." },
        new HintInfo { auto = true, hint = "Fire the pistachio at the group of critters." },
        new HintInfo { auto = false, hint = "The powerup got away. Here comes another one: hit it!" },
        new HintInfo { auto = false, hint = "" }
    };

    /// <summary>
    /// Sprite names per step, where null means the step has no picture. BuildTutorial keeps null as
    /// a null sprite, and it also loads a second set with "Touch" appended. Every non-null name
    /// therefore needs both sprites, for example "TutorialPull" and "TutorialPullTouch".
    /// </summary>
    private static readonly string[] _tutorialImages =
    {
        "TutorialPull", "TutorialParachute", "TutorialWalk", "TutorialRun", "TutorialNutQueue",
        "NutCoconut", "NutWalnut", "NutPistachio", "PowerupLife", null
    };

    /// <summary>Builds the "Game" or "Tutorial" scene and returns its GameUI.</summary>
    public static GameUI Build(WorldType type)
    {
        // The world is built first, and the canvas is read from WorldScene only after that call,
        // in this order.
        var world = WorldScene.Build(type);
        var canvas = WorldScene.Canvas;
        bool tutorial = type == WorldType.Tutorial;
        // One fade image is created here and handed to both GameUI and, in the tutorial, to
        // Tutorial, so both work on the same object. It is stretched over the canvas only at the
        // end of Build.
        var fade = Ui.Image("FadeImage", canvas, null, Color.clear, false);
        var gameUI = BuildGameUI(canvas, fade, tutorial);
        // The world gets its GameUI before the tutorial is built, so it is already set when
        // BuildTutorial receives the world.
        world.gameUI = gameUI;
        if (tutorial)
        {
            // Only the Tutorial scene gets a Tutorial component; in a normal game world.tutorial
            // is not assigned here.
            world.tutorial = BuildTutorial(canvas, world, fade);
        }
        Ui.Fill(fade.gameObject);
        return gameUI;
    }

    private static GameUI BuildGameUI(RectTransform canvas, Image fade, bool tutorial)
    {
        // Built with false and switched on by SetActive(true) only after every field is filled.
        // Unity runs the component's activation callbacks with all references already in place.
        var go = Ui.Node("GameUI", canvas, false);
        Ui.Fill(go);
        Ui.Source(go, "PanelOpen", 0.3f);
        var ui = go.AddComponent<GameUI>();
        ui.fadeImage = fade;

        // The score panel is anchored at top centre; TopPanel puts its top edge 20 units below the
        // screen top.
        var score = TopPanel("ScoreHud", go.transform, new Vector2(0.5f, 1.0f), 0.0f, 360.0f, 120.0f);
        ui.scoreText = Ui.Text("ScoreText", score, "0", 72.0f);
        // A quick pulse: the scale goes to 1.3 over 0.08, then back to 1.0 over 0.12.
        ui.scoreTextPulse = new[] { new PulseFrame { scale = 1.3f, time = 0.08f }, new PulseFrame { scale = 1.0f, time = 0.12f } };
        // The pause button exists only in a normal game; the tutorial has its own skip flow
        // instead.
        if (!tutorial)
        {
            Ui.Place(Ui.Button("PauseButton", score, null, ui.ButtonPause), 240.0f, 0.0f, 96.0f, 96.0f);
        }

        var lives = TopPanel("LivesHud", go.transform, new Vector2(0.0f, 1.0f), 20.0f, 420.0f, 120.0f);
        var hearts = Ui.Node("Hearts", lives);
        Ui.Fill(hearts);
        ui.lifeTransform = Ui.Rect(hearts);
        // Three heart slots. lifeOutline and lifeFill are parallel arrays, and the loop runs over
        // the outline length, so both must stay the same size.
        ui.lifeOutline = new Image[3];
        ui.lifeFill = new Image[3];
        for (int i = 0; i < ui.lifeOutline.Length; i++)
        {
            ui.lifeOutline[i] = Ui.Image("Heart" + i, hearts.transform, "HeartOutline");
            // x = -130 + 130·i gives -130, 0 and 130 for the three 100-wide hearts, leaving
            // 30-unit gaps.
            Ui.Place(ui.lifeOutline[i], -130.0f + 130.0f * i, 0.0f, 100.0f, 100.0f);
            // Each fill image is a child of its outline, so it moves with that heart.
            ui.lifeFill[i] = Ui.Filled("HeartFill" + i, ui.lifeOutline[i].transform, "Heart", Color.white);
            Ui.Fill(ui.lifeFill[i].gameObject, 8.0f);
        }
        // A separate group of one heart plus a count text, which starts with "x4" as placeholder
        // text. GameUI decides when it shows.
        ui.lifeOverflow = Ui.Node("LifeOverflow", lives, false);
        ui.lifeOverflowTransform = Ui.Place(ui.lifeOverflow, -80.0f, 0.0f, 200.0f, 100.0f);
        Ui.Place(Ui.Image("OverflowHeart", ui.lifeOverflow.transform, "Heart"), -50.0f, 0.0f, 100.0f, 100.0f);
        ui.lifeCount = Ui.Text("LifeCount", ui.lifeOverflow.transform, "x4", 56.0f);
        Ui.Place(ui.lifeCount, 60.0f, 0.0f, 120.0f, 100.0f);
        ui.lifePulse = new[] { new PulseFrame { scale = 1.4f, time = 0.1f }, new PulseFrame { scale = 1.0f, time = 0.15f } };
        // Unlike the pulses, these values swing around zero (12, then -12, then 0) over 0.05, 0.1
        // and 0.05, and end back at 0.
        ui.lifeTwitch = new[]
        {
            new PulseFrame { scale = 12.0f, time = 0.05f }, new PulseFrame { scale = -12.0f, time = 0.1f }, new PulseFrame { scale = 0.0f, time = 0.05f }
        };
        // Outline tint for a full heart versus an empty one; the empty one is grey at 60% alpha.
        ui.lifeOutlineFilled = new Color(0.55f, 0.1f, 0.1f, 1.0f);
        ui.lifeOutlineEmpty = new Color(0.5f, 0.5f, 0.5f, 0.6f);
        ui.lifeFillRate = 2.5f;

        // The nut queue panel is anchored at the top-right corner, 20 units in from the right
        // edge.
        var nuts = TopPanel("NutsHud", go.transform, new Vector2(1.0f, 1.0f), -20.0f, 480.0f, 160.0f);
        ui.nutImages = new Image[3];
        for (int i = 0; i < ui.nutImages.Length; i++)
        {
            ui.nutImages[i] = Ui.Image("NutSlot" + i, nuts, "Acorn");
            var rect = Ui.Rect(ui.nutImages[i]);
            // Each slot is anchored to the panel's left middle. No position is set here; GameUI
            // lays the slots out using nutOffset, nutPadding and nutSizes.
            rect.anchorMin = rect.anchorMax = new Vector2(0.0f, 0.5f);
        }
        // The sprite order Acorn, Walnut, Coconut, Pistachio is the order GameUI indexes by.
        ui.nutSprites = Ui.Sprites("Acorn", "Walnut", "Coconut", "Pistachio");
        ui.nutSizes = new Vector2(80.0f, 120.0f);
        // Three tints: fully transparent white, opaque white and 70%-alpha white.
        ui.nutColors = new[] { new Color(1.0f, 1.0f, 1.0f, 0.0f), Color.white, new Color(1.0f, 1.0f, 1.0f, 0.7f) };
        ui.nutOffset = new Vector2(120.0f, 0.0f);
        ui.nutPadding = 16.0f;
        ui.nutAnimationSpeed = 480.0f;

        // These three arrays are parallel: score, lives and nuts pair with the three
        // componentSpeed entries. The second componentRange value, -20, equals the y that TopPanel
        // gives each panel.
        ui.components = new[] { Ui.Rect(score), Ui.Rect(lives), Ui.Rect(nuts) };
        ui.componentRange = new Vector2(200.0f, -20.0f);
        ui.componentSpeed = new[] { 900.0f, 900.0f, 900.0f };

        ui.clock = Ui.Node("Clock", go.transform, false);
        // The clock sits at top centre, its centre 160 below the top edge, just under the score
        // panel.
        Anchor(Ui.Place(ui.clock, 0.0f, -160.0f, 120.0f, 120.0f), new Vector2(0.5f, 1.0f));
        Ui.Image("ClockFace", ui.clock.transform, "ClockFace");
        ui.clockFill = Ui.Filled("ClockFill", ui.clock.transform, "ClockFill", Color.white);
        ui.clockAudio = Ui.Source(ui.clock, "ClockTick", 1.0f);
        // The tick sound is set to loop, so it keeps playing until GameUI stops it.
        ui.clockAudio.loop = true;

        // Pause panel. Resume, Restart and Menu are stacked 130 units apart at y 120, -10 and
        // -140.
        var pause = DimPanel("Pause", go.transform);
        Ui.Place(Ui.Text("PauseTitle", pause.transform, "Paused", 96.0f), 0.0f, 300.0f, 800.0f, 140.0f);
        Ui.Place(Ui.Button("ResumeButton", pause.transform, "Resume", ui.ButtonResume), 0.0f, 120.0f, 480.0f, 110.0f);
        Ui.Place(Ui.Button("RestartButton", pause.transform, "Restart", ui.ButtonRestart), 0.0f, -10.0f, 480.0f, 110.0f);
        Ui.Place(Ui.Button("QuitButton", pause.transform, "Menu", ui.ButtonQuit), 0.0f, -140.0f, 480.0f, 110.0f);
        ui.soundImage = IconButton("SoundButton", pause.transform, -90.0f, ui.ButtonSound);
        // Three sound sprites in the order Off, Minimal, Full, matching the options of the
        // settings Sound dropdown in MenuScene.
        ui.soundImages = Ui.Sprites("SoundOff", "SoundMinimal", "SoundFull");
        ui.musicImage = IconButton("MusicButton", pause.transform, 90.0f, ui.ButtonMusic);
        ui.musicImages = Ui.Sprites("MusicOff", "MusicOn");
        ui.pauseUI = pause;

        // The game-over panel has three pages, titled by pageTitles: the stats rows, then local
        // and global scores shown in overScoreUI. Prev and Next sit at x ±400 beside the title.
        var over = DimPanel("GameOver", go.transform);
        Ui.Place(Ui.Text("GameOverTitle", over.transform, "Game Over", 96.0f), 0.0f, 420.0f, 800.0f, 140.0f);
        ui.pageTitle = Ui.Text("OverPageTitle", over.transform, "Stats", 56.0f);
        Ui.Place(ui.pageTitle, 0.0f, 300.0f, 600.0f, 80.0f);
        ui.pageTitles = new[] { "Stats", "Local Scores", "Global Scores" };
        Ui.Place(Ui.Button("PrevPageButton", over.transform, null, ui.ButtonPrev), -400.0f, 300.0f, 96.0f, 96.0f);
        Ui.Place(Ui.Button("NextPageButton", over.transform, null, ui.ButtonNext), 400.0f, 300.0f, 96.0f, 96.0f);
        var stats = Ui.Node("OverStatsPage", over.transform);
        Ui.Place(stats, 0.0f, 20.0f, 900.0f, 480.0f);
        // The stat rows sit 120 apart at y 120, 0 and -120; StatRow returns only the value text.
        ui.overScoreText = StatRow(stats.transform, "Score", 120.0f);
        ui.overNutText = StatRow(stats.transform, "Nuts", 0.0f);
        ui.overTimeText = StatRow(stats.transform, "Time", -120.0f);
        ui.overStats = stats;
        ui.overScoreUI = Ui.Scores("OverScoresPage", over.transform, false);
        Anchor(Ui.Place(ui.overScoreUI, 0.0f, 20.0f, 1000.0f, 480.0f), new Vector2(0.5f, 0.5f));
        // Restart and Quit reuse the same handlers as the pause panel's buttons.
        Ui.Place(Ui.Button("OverRestartButton", over.transform, "Play Again", ui.ButtonRestart), -260.0f, -400.0f, 480.0f, 110.0f);
        Ui.Place(Ui.Button("OverQuitButton", over.transform, "Menu", ui.ButtonQuit), 260.0f, -400.0f, 480.0f, 110.0f);
        ui.overUI = over;

        // The popup is parented to the canvas, not to the GameUI node, so it does not follow that
        // node's state.
        ui.achievementPopup = BuildAchievementPopup(canvas);
        go.SetActive(true);
        return ui;
    }

    private static AchievementPopupUI BuildAchievementPopup(RectTransform canvas)
    {
        var go = Ui.Node("AchievementPopup", canvas, false);
        // The anchor and pivot are both bottom centre, so y -200 puts the 140-high popup fully
        // below the screen. That matches the first value of verticalRange.
        Anchor(Ui.Place(go, 0.0f, -200.0f, 640.0f, 140.0f), new Vector2(0.5f, 0.0f));
        Ui.Image("AchievementPopupBackground", go.transform, "PopupBackground");
        Ui.Source(go, "AchievementUnlocked", 1.0f);
        var popup = go.AddComponent<AchievementPopupUI>();
        popup.icon = Ui.Image("AchievementPopupIcon", go.transform, "AchievementLocked");
        Ui.Place(popup.icon, -240.0f, 0.0f, 110.0f, 110.0f);
        popup.title = Ui.Text("AchievementPopupTitle", go.transform, "", 40.0f);
        Ui.Place(popup.title, 60.0f, 0.0f, 460.0f, 110.0f);
        popup.verticalRange = new Vector2(-200.0f, 40.0f);
        // The popup shows for up to 3.0; the two 0.4 values are the slide-in and slide-out times
        // used with verticalRange.
        popup.timeMax = 3.0f;
        popup.timeVertical = new Vector2(0.4f, 0.4f);
        go.SetActive(true);
        return popup;
    }

    private static Tutorial BuildTutorial(RectTransform canvas, World world, Image fade)
    {
        var go = Ui.Node("TutorialPanel", canvas, false);
        // The text panel hangs 40 below the top centre, 1400 by 260.
        Anchor(Ui.Place(go, 0.0f, -40.0f, 1400.0f, 260.0f), new Vector2(0.5f, 1.0f));
        Ui.Image("TutorialBackground", go.transform, "PanelBackground");
        var tutorial = go.AddComponent<Tutorial>();
        tutorial.text = Ui.Text("TutorialText", go.transform, "", 40.0f);
        Ui.Place(tutorial.text, 100.0f, 0.0f, 1100.0f, 220.0f);
        tutorial.image = Ui.Image("TutorialImage", go.transform, null);
        Ui.Place(tutorial.image, -580.0f, 0.0f, 200.0f, 200.0f);
        // The arrow is a model in the world, not a UI element, and starts hidden until a step
        // needs it. The 7 is passed here and to both meshes below.
        var arrow = WorldScene.Model("TutorialArrow", world.transform, "ArrowStatic", 7);
        arrow.gameObject.SetActive(false);
        tutorial.arrow = arrow;
        tutorial.arrowStatic = Assets.Mesh("ArrowStatic", 7);
        tutorial.arrowBound = Assets.Mesh("ArrowBound", 7);

        // The skip button is parented directly to the canvas at the bottom-right corner, 140 in
        // from the right and 80 up.
        var skip = Ui.Button("SkipButton", canvas, "Skip", tutorial.ButtonSkip);
        Anchor(Ui.Place(skip, -140.0f, 80.0f, 220.0f, 90.0f), new Vector2(1.0f, 0.0f));
        tutorial.skipButton = skip.gameObject;

        // This panel holds Play and Menu side by side at x ±260.
        var done = Ui.Node("TutorialDonePanel", canvas, false);
        Ui.Place(done, 0.0f, -120.0f, 1000.0f, 200.0f);
        Ui.Place(Ui.Button("TutorialPlayButton", done.transform, "Play", tutorial.ButtonPlay), -260.0f, 0.0f, 480.0f, 110.0f);
        Ui.Place(Ui.Button("TutorialMenuButton", done.transform, "Menu", tutorial.ButtonMenu), 260.0f, 0.0f, 480.0f, 110.0f);
        tutorial.buttons = done;

        // DimPanel makes "SkipPanel" over a half-black "SkipBackground". Its Play and Menu buttons
        // share the handlers of the done panel.
        var frame = DimPanel("Skip", canvas);
        Ui.Place(Ui.Text("SkipQuestion", frame.transform, "Skip the tutorial?", 64.0f), 0.0f, 200.0f, 1000.0f, 120.0f);
        Ui.Place(Ui.Button("SkipPlayButton", frame.transform, "Play", tutorial.ButtonPlay), 0.0f, 40.0f, 480.0f, 110.0f);
        Ui.Place(Ui.Button("SkipMenuButton", frame.transform, "Menu", tutorial.ButtonMenu), 0.0f, -90.0f, 480.0f, 110.0f);
        Ui.Place(Ui.Button("DeclineButton", frame.transform, "Keep Learning", tutorial.ButtonDecline), 0.0f, -220.0f, 480.0f, 110.0f);
        tutorial.skipFrame = frame;

        tutorial.stateTexts = _tutorialTexts;
        tutorial.stateHintInfo = _tutorialHints;
        // ConvertAll keeps the index alignment with the texts, and null names stay null. The
        // mobile set adds "Touch", so "NutCoconut" loads "NutCoconutTouch".
        tutorial.stateImages = System.Array.ConvertAll(_tutorialImages, name => name != null ? Ui.Sprite(name) : null);
        tutorial.stateImagesMobile = System.Array.ConvertAll(_tutorialImages, name => name != null ? Ui.Sprite(name + "Touch") : null);
        // The array has one slot per step (ten). Only the Slingshot and Critter steps get an arrow
        // here; the other entries are left unset.
        tutorial.stateArrows = new ArrowState[_tutorialTexts.Length];
        tutorial.stateArrows[(int)TutorialState.Slingshot] = new ArrowState { type = ArrowType.Static, position = new Vector3(5.0f, 2.5f, 0.0f) };
        tutorial.stateArrows[(int)TutorialState.Critter] = new ArrowState { type = ArrowType.Static, position = new Vector3(5.0f, 5.0f, 0.0f) };
        tutorial.timeout = 8.0f;
        tutorial.fadeImage = fade;
        go.SetActive(true);
        return tutorial;
    }

    /// <summary>A HUD part anchored to the top edge, so sliding it up moves it off screen.</summary>
    private static Transform TopPanel(string name, Transform parent, Vector2 anchor, float x, float width, float height)
    {
        // The pivot is set equal to the anchor, so x and the fixed y of -20 are measured from that
        // edge or corner. For example, anchor (1, 1) with x -20 puts the panel's top-right corner
        // 20 in and 20 down.
        var go = Ui.Node(name, parent);
        var rect = Ui.Place(go, x, -20.0f, width, height);
        rect.anchorMin = rect.anchorMax = anchor;
        rect.pivot = anchor;
        return go.transform;
    }

    private static RectTransform Anchor(RectTransform rect, Vector2 anchor)
    {
        // The pivot matches the anchor, so the anchored position is measured from that point. The
        // same rect is returned so calls can be chained around Ui.Place.
        rect.anchorMin = rect.anchorMax = anchor;
        rect.pivot = anchor;
        return rect;
    }

    /// <summary>A button with a separate icon image, which the game swaps (sound and music).</summary>
    private static Image IconButton(string name, Transform parent, float x, System.Action onClick)
    {
        var button = Ui.Button(name, parent, null, onClick);
        Ui.Place(button, x, -280.0f, 120.0f, 120.0f);
        // The icon name is derived from the button name: "SoundButton" becomes "SoundIcon". The
        // method returns the icon image, not the button, because the icon is what gets swapped.
        var icon = Ui.Image(name.Replace("Button", "Icon"), button.transform, null);
        Ui.Fill(icon.gameObject, 12.0f);
        return icon;
    }

    private static TextMeshProUGUI StatRow(Transform parent, string label, float y)
    {
        // The label sits at x -200 and the value at +200 on the same y. For "Score" they are named
        // "OverScoreLabel" and "OverScore".
        Ui.Place(Ui.Text("Over" + label + "Label", parent, label, 48.0f), -200.0f, y, 400.0f, 100.0f);
        var value = Ui.Text("Over" + label, parent, "0", 56.0f);
        Ui.Place(value, 200.0f, y, 400.0f, 100.0f);
        return value;
    }

    /// <summary>An inactive full-screen panel NAMEPanel over a dimmed NAMEBackground.</summary>
    private static GameObject DimPanel(string name, Transform parent)
    {
        // The panel's name gets "Panel" appended, so callers pass just the stem, as with "Pause"
        // giving "PausePanel".
        var panel = Ui.Node(name + "Panel", parent, false);
        Ui.Fill(panel);
        // The background is black at 50% alpha, which dims the game behind the panel.
        Ui.Image(name + "Background", panel.transform, "PanelBackground", new Color(0.0f, 0.0f, 0.0f, 0.5f));
        return panel;
    }
}
