/*
 * Drives the whole game through scripted menu sessions and checks what each `show` command prints.
 * Each test builds a Play, which starts the host with seed 1 and a PlayerPrefs folder of its own.
 * The Play feeds the host a newline-separated command script and returns its output and errors
 * together. Play.Shows splits that output at each show marker and fails the test on a bad line or
 * an exception. PlayerPrefs persist between Run calls on one Play, so a later Run continues as a
 * restart would. Tests that need online scores start a ScoreServer and point Play.Server at it;
 * without one, the game's board address maps to a closed local port.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>
/// The menu's jobs, played through the start as a person plays them.
/// </summary>
public class MenuJobTests
{
    /// <summary>
    /// Answers the first-run name popup with its defaults, so the commands after it act on the
    /// plain menu; on fresh prefs that popup is open at start (see MenuStart).
    /// </summary>
    private const string Named = "click NameOkButton\n";
    /// <summary>
    /// Opens the global board and waits half a second before showing, long enough for the rows or
    /// the failure text to replace the spinner.
    /// </summary>
    private const string OpenGlobal = "click ProgressButton\nclick GlobalTab\nwait 0.5\nshow\n";

    [Fact]
    public void MenuStart()
    {
        // A fresh player and one whose stored prefs stand for an earlier install.
        using (var play = new Play())
        using (var older = new Play())
        {
            var first = play.Run("show\n");
            // Store must come before the first Run, because it rewrites the prefs file; a stored
            // version 1 with a name gets the share and info popups instead of the name popup.
            older.Store(("version", 1), ("localName", "Nora"));
            var upgrade = Play.Shows(older.Run("show\n"));

            Assert.Contains("Authentication for local user result = <true>", first);
            Assert.Contains("open: NamePopup\n", first);
            Assert.Contains("VersionLabel: \"v1.0\"", first);
            Assert.Contains("open: SharePopup, InfoPopup\n", upgrade[0]);
            Assert.Contains("ShareDescription: \"Your best scores go on the global board under your name.", upgrade[0]);
        }
    }

    [Fact]
    public void NameAndSharingAnswers()
    {
        using (var play = new Play())
        using (var older = new Play())
        {
            // The set after the last show is kept in PlayerPrefs, so the next Run's settings page
            // shows the new name.
            var named = Play.Shows(play.Run("click NameShareToggle\nclick NameOkButton\nclick SettingsButton\nshow\nset NameInput Nutty Nora\n"));
            var renamed = Play.Shows(play.Run("click SettingsButton\nshow\n"));
            older.Store(("version", 1), ("localName", "Nora"));
            // Answering No in the share popup closes it, and the later run shows sharing switched
            // off.
            var answered = Play.Shows(older.Run("click ShareNoButton\nclick InfoOkayButton\nshow\n"));
            var later = Play.Shows(older.Run("click SettingsButton\nshow\n"));

            Assert.Contains("open: SettingsPage\n", named[0]);
            Assert.Contains("NameInput: \"Anonymous\", InputFrame\n  ShareToggle: on\n", named[0]);
            Assert.Contains("NameInput: \"Nutty Nora\"", renamed[0]);
            Assert.Contains("open: none\n", answered[0]);
            Assert.Contains("open: SettingsPage\n", later[0]);
            Assert.Contains("ShareToggle: off\n", later[0]);
        }
    }

    [Fact]
    public void PlayLoadsTutorialThenGame()
    {
        using (var play = new Play())
        {
            // The first show comes 0.5 s after Play, while the menu is still fading. One more
            // second has the tutorial loaded. The skip buttons lead back to the menu, and the next
            // Play click loads the game itself.
            var shows = Play.Shows(play.Run(Named + "click PlayButton\nwait 0.5\nshow\nwait 1\nshow\n"
                + "click SkipButton\nclick SkipMenuButton\nwait 1.2\nshow\nclick PlayButton\nwait 1.2\nshow\n"));

            Assert.StartsWith("Menu at", shows[0]);
            // The pattern needs an alpha from 0.1 up to below 1, so the fade must be partway,
            // neither finished nor unstarted.
            Assert.Matches(@"fade: FadeImage alpha 0\.[1-9]", shows[0]);
            Assert.StartsWith("Tutorial at", shows[1]);
            Assert.StartsWith("Menu at", shows[2]);
            Assert.StartsWith("Game at", shows[3]);
        }
    }

    [Fact]
    public void SettingsPage()
    {
        using (var play = new Play())
        {
            var set = Play.Shows(play.Run(Named + "click SettingsButton\nwait 0.5\nset ThemeDropdown Winter\nshow\n"
                + "set QualityDropdown Low\nset WeatherToggle off\nset FullscreenToggle off\nset SoundDropdown Minimal\nset MusicToggle off\nshow\n"));
            // A new run with the same prefs, so every choice above must have been stored, not only
            // applied.
            var kept = Play.Shows(play.Run("click SettingsButton\nwait 0.5\nshow\n"));

            Assert.Contains("sky: #DCEAF4\n", set[0]);
            Assert.Contains("weather: SnowWeather\n", set[0]);
            Assert.Contains("weather: none\n", set[1]);
            Assert.Contains("  GrassLow (", set[1]);
            Assert.Contains("music: MusicSourceA stopped", set[1]);
            // The number beside each dropdown is the option's index: Winter is 3 and Low and
            // Minimal are 1.
            Assert.Contains("ThemeDropdown: 3 \"Winter\", DropdownFrame\n  QualityDropdown: 1 \"Low\", DropdownFrame\n  WeatherToggle: off\n"
                + "  FullscreenToggle: off\n  SoundDropdown: 1 \"Minimal\", DropdownFrame\n  MusicToggle: off\n", kept[0]);
        }
    }

    [Fact]
    public void SharingOffOpensTheResetPopup()
    {
        using (var server = new ScoreServer())
        using (var play = new Play { Server = server.Url })
        {
            // Names the player Tester with sharing switched on in the name popup.
            play.Run("set NameField Tester\nclick NameShareToggle\nclick NameOkButton\n");
            server.Post("ann", "Ann", 50);
            // Ann's 50 beats Tester's 30, so Tester sits at rank 2.
            server.Post(play.PlayerId, "Tester", 30);
            // Turning sharing off opens ResetPopup; No keeps Tester's score on the board. Turning
            // sharing on and off again and then answering Yes removes it.
            var shows = Play.Shows(play.Run("click SettingsButton\nset ShareToggle off\nshow\nclick ResetNoButton\nclick BackButton\n" + OpenGlobal
                + "click BackButton\nclick SettingsButton\nset ShareToggle on\nset ShareToggle off\nclick ResetYesButton\nwait 0.5\n"));
            var later = Play.Shows(play.Run(OpenGlobal));

            Assert.Contains("open: SettingsPage, ResetPopup\n", shows[0]);
            Assert.Contains("open: ProgressPage\n", shows[1]);
            Assert.Contains("  2 | Tester | 30 (highlighted)\n", shows[1]);
            // After the reset only Ann remains, followed by a row of dashes.
            Assert.Contains("  1 | Ann | 50\n  -- | -- | --\n", later[0]);
        }
    }

    [Fact]
    public void ProgressPage()
    {
        using (var play = new Play())
        {
            // Achievement 00 is stored as complete with its finish time, and 04 is stored at 40.
            // statLongest 754 is in seconds, and four scores are stored with their times.
            play.Store(("version", 2), ("localName", "Tester"), ("shareScoresConsent", 1), ("localAProgress00", 1), ("localAUpdate00", 1718452800),
                ("localAProgress04", 40), ("localAUpdate04", 1718452800), ("statGames", 5), ("statLongest", 754), ("statNuts", 1234),
                ("statHits", 56), ("statBounces", 7), ("scoreValue0", 300), ("scoreTime0", 1718452800), ("scoreValue1", 250),
                ("scoreTime1", 1718539200), ("scoreValue2", 120), ("scoreTime2", 1718625600), ("scoreValue3", 80), ("scoreTime3", 1718712000));
            var shows = Play.Shows(play.Run("click ProgressButton\nshow\nclick ScoresTab\nshow\n"));

            // The incomplete Slinger at 40% is listed before the completed one, matching the order
            // Achievement.Compare gives.
            Assert.Contains("GlobalTabLabel: \"Global\"\n  AchievementTitle: \"Slinger\"\n  AchievementDescription: \"Fire 100 nuts.\"\n  ProgressText: \"40%\"\n", shows[0]);
            Assert.Contains("AchievementTitle: \"That's Nuts!\"\n  AchievementDescription: \"Play your first game.\"\n"
                + $"  AchievementDate: \"Unlocked: {Day(1718452800)}\"\ncontrols:", shows[0]);
            // Only the top three scores are bold; the fourth row is plain.
            Assert.Contains($"  1 | {Day(1718452800)} | 300 (bold)\n  2 | {Day(1718539200)} | 250 (bold)\n  3 | {Day(1718625600)} | 120 (bold)\n"
                + $"  4 | {Day(1718712000)} | 80\n  -- | -- | --\n", shows[1]);
            // 754 seconds prints as 12:34, twelve minutes and 34 seconds.
            Assert.Contains("StatsLeftValues: \"5\\n12:34\"", shows[1]);
            // N0 uses the current culture's group separator, as the game's own output must for
            // this to match.
            Assert.Contains($"StatsRightValues: \"{1234:N0}\\n56\\n7\"", shows[1]);
        }
    }

    [Fact]
    public void GlobalScores()
    {
        using (var server = new ScoreServer())
        using (var play = new Play { Server = server.Url })
        using (var offline = new Play())
        {
            play.Run(Named);
            // Scores run from 990 for Player 1 down to 800 for Player 20, ten apart.
            for (int i = 1; i <= 20; i++)
            {
                server.Post("p" + i, "Player " + i, 1000 - 10 * i);
            }
            // 895 falls between Player 10's 900 and Player 11's 890, so Tester ranks 11th and
            // every player after moves down one.
            server.Post(play.PlayerId, "Tester", 895);
            // The first show comes before the reply and sees the spinner. One scroll down reaches
            // rank 17, which is Player 16 because Tester sits above; two scrolls up reach the top,
            // and Home returns to Tester's row.
            var shows = Play.Shows(play.Run("click ProgressButton\nclick GlobalTab\nshow\n" + "wait 0.5\nshow\nclick ScrollDownButton\nwait 0.5\nshow\n"
                + "click ScrollUpButton\nwait 0.5\nclick ScrollUpButton\nwait 0.5\nshow\nclick ScrollHomeButton\nwait 0.5\nshow\n"));
            // With no server, the default address reaches a closed port and the board shows its
            // failure text.
            var failed = Play.Shows(offline.Run(Named + OpenGlobal));

            Assert.Contains("spinner: LoadingSpinner\n", shows[0]);
            Assert.Contains("  10 | Player 10 | 900\n  11 | Tester | 895 (highlighted)\n", shows[1]);
            Assert.Contains("  17 | Player 16 | 840\n", shows[2]);
            Assert.Contains("  1 | Player 1 | 990\n", shows[3]);
            Assert.Contains("  11 | Tester | 895 (highlighted)\n", shows[4]);
            Assert.Contains("LoadingFailed: \"Could not reach the score server.\\nPlease try again later.\"", failed[0]);
        }
    }

    [Fact]
    public void Nutopedia()
    {
        using (var play = new Play())
        {
            // Prev from Acorn gives Pistachio, and Next brings Acorn back, so the list wraps at
            // its start.
            var shows = Play.Shows(play.Run(Named + "click NutopediaButton\nshow\nclick PrevButton\nshow\nclick NextButton\nshow\n"
                + "click CrittersTab\nclick NextButton\nshow\nclick PowerupsTab\nclick PrevButton\nshow\n"));

            Assert.Contains("EntryName: \"Acorn\"", shows[0]);
            Assert.Contains("EntryName: \"Pistachio\"", shows[1]);
            Assert.Contains("EntryName: \"Acorn\"", shows[2]);
            Assert.Contains("EntryName: \"Fox\"", shows[3]);
            Assert.Contains("EntryName: \"Clock\"", shows[4]);
            // The selected preview sits at the strip's centre on every tab, whatever its length.
            Assert.Contains("nut-o-pedia: image PistachioPicture, selected PistachioPreview at x 0\n", shows[1]);
            Assert.Contains("nut-o-pedia: image FoxPicture, selected FoxPreview at x 0\n", shows[3]);
            Assert.Contains("nut-o-pedia: image ClockPicture, selected ClockPreview at x 0\n", shows[4]);
        }
    }

    [Fact]
    public void CreditsLinksBackAndQuit()
    {
        using (var play = new Play())
        {
            // The first escape closes the credits page; the second, on the bare menu, makes the
            // game quit.
            var output = play.Run(Named + "click CreditsButton\nshow\nclick CreditsArtTab\nclick InstagramButton\nclick WebButton\nshow\n"
                + "click BackButton\nshow\nclick CreditsButton\npress escape\nrelease escape\nshow\npress escape\nrelease escape\nshow\n");
            var shows = Play.Shows(output);

            Assert.Contains("open: CreditsPage, CreditsGamePage\n", shows[0]);
            Assert.Contains("open: CreditsPage, CreditsArtPage\n", shows[1]);
            // Each link button prints an OpenURL line with its address instead of opening a
            // browser.
            Assert.Contains("OpenURL https://www.instagram.com/examplestudio/\nOpenURL https://www.game-site.example\n", output);
            Assert.Contains("open: none\n", shows[2]);
            Assert.Contains("open: none\n", shows[3]);
            Assert.Contains("\nQuit\n", output);
            // The script has four show commands, and each must print exactly once.
            Assert.Equal(4, shows.Length);
        }
    }

    [Fact]
    public void LayoutFollowsTheScreen()
    {
        using (var play = new Play())
        {
            // Each screen command is followed by a 0.2 s wait before the show so the layout has
            // time to follow the new size.
            var shows = Play.Shows(play.Run(Named + "screen 1080 1920\nwait 0.2\nshow\nclick SettingsButton\nshow\n"
                + "click BackButton\nclick ProgressButton\nclick ScoresTab\nshow\nscreen 1920 1080\nwait 0.2\nshow\n"));

            // The portrait camera size is 16.00 and the landscape one is 9.00, in the same ratio
            // as 1920 to 1080.
            Assert.Contains("camera: size 16.00 ", shows[0]);
            // In portrait the title is anchored to the top edge and the buttons to the bottom one.
            Assert.Contains("Title: anchors (0, 1)-(1, 1) offsets (0, -420) (0, -160)\n  TopButtons: anchors (0, 0)-(1, 0) offsets (0, 40) (0, 160)\n", shows[0]);
            Assert.Contains("sprite PageTall\n  SettingsLeft: anchors (0.5, 0.5)-(0.5, 0.5) pos (0, 300) size (900, 380)\n", shows[1]);
            Assert.Contains("ScoreArea: anchors (0, 0)-(1, 1) offsets (40, 420) (-40, -100)\n  StatsLeft: anchors (0.5, 0.5)-(0.5, 0.5) pos (-230, -400)", shows[2]);
            Assert.Contains("camera: size 9.00 ", shows[3]);
            // In landscape the buttons move to the top and the page uses its wide sprite, with the
            // stats moved to the right of the scores.
            Assert.Contains("TopButtons: anchors (0, 1)-(1, 1) offsets (0, -160) (0, -40)\n  Pages: anchors (0.5, 0.5)-(0.5, 0.5) pos (0, -80) size (1700, 820) sprite PageWide\n"
                + "  ScoreArea: anchors (0, 0)-(1, 1) offsets (40, 40) (-640, -100)\n  StatsLeft: anchors (0.5, 0.5)-(0.5, 0.5) pos (560, 120)", shows[3]);
        }
    }

    [Fact]
    public void ButtonsAnswerPointerAndSelection()
    {
        using (var play = new Play())
        {
            // The first show comes with the default sound setting; Minimal is chosen before the
            // second one.
            var shows = Play.Shows(play.Run(Named + "click SettingsButton\nshow\nset SoundDropdown Minimal\nclick BackButton\nclick ProgressButton\nclick GlobalTab\nshow\n"));

            // With default sound, the pointer over a button plays its hover sound.
            Assert.Matches("sounds: .*ButtonHover", shows[0]);
            Assert.Contains("SettingsButton: SettingsButtonIconSelected, selected (turned ", shows[0]);
            // With Minimal sound, no sounds are playing.
            Assert.Contains("sounds: none\n", shows[1]);
            // The open tab shows as pressed and disabled, so it cannot be clicked again.
            Assert.Contains("AchievementsTab: ButtonNormal\n  ScoresTab: ButtonNormal\n  GlobalTab: ButtonPressed, disabled", shows[1]);
            // At the top of the board the scroll-up button is disabled.
            Assert.Contains("ScrollUpButton: ScrollUpButtonIconDisabled, disabled\n", shows[1]);
        }
    }

    /// <summary>A Unix time's local date, as the game writes it.</summary>
    private static string Day(int time)
    {
        // Uses the machine's time zone and culture, so the expected day and month name match
        // whatever the game prints on the same machine.
        return $"{DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime:MMM d, yyyy}";
    }
}
