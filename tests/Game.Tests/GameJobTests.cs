/*
 * Plays scripted sessions and checks printed snapshots. Play runs a text script of commands (wait,
 * press, release, hold, click, set, show) on a scene. Play.Shows gives one entry per show command,
 * in order, so each index in the asserts names a show in its script. Later runs on the same Play
 * see what earlier runs stored. ScoreServer holds the global scores that Play reaches through
 * Server. Two tests drive a Runner directly under TempPrefs, calling World, Music and Grass
 * members, and reset EngineLoop in a finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's and the tutorial's jobs, played through the start as a person plays them, then the
/// rules of World.UpdateLives, ScoreUI's global pages and Settings' info popup.
/// </summary>
public class GameJobTests
{
    /// <summary>
    /// Thirty-three seconds with no shot fired. The ScoreUI test then finds the player at score 0,
    /// and the lives test's stats read one game of 00:30.
    /// </summary>
    private const string ToGameOver = "wait 33\n";
    /// <summary>
    /// Two NextPageButton clicks pass the score page and the local rows to reach the global rows,
    /// as the game-over test shows page by page. The piece ends with its own show, so a caller's
    /// first show is the second entry.
    /// </summary>
    private const string ToGlobalPage = "click NextPageButton\nclick NextPageButton\nwait 0.5\nshow\n";

    [Fact]
    public void GameRound()
    {
        using (var play = new Play())
        {
            // Four shows: mid-draw after 0.3 s of holding space, 0.2 s after release with the
            // acorn in flight, after five more shots, and 25 s later.
            var shows = Play.Shows(play.Run("wait 0.5\npress space\nwait 0.3\nshow\nrelease space\nwait 0.2\nshow\nwait 1.2\n"
                + Shots(5) + "show\nwait 25\nshow\n", "Game"));
            // A touch shot fires on the frame the finger lifts; a later key charge still draws.
            var touched = Play.Shows(play.Run("wait 0.5\nhold touch 0.5\nwait 3\npress space\nwait 0.4\nshow\n", "Game"));

            // (-12.0, 3.0) is also where the pause test finds the nut held after Restart.
            Assert.Contains("Guide line (24 points) from (-12.0, 3.0)", shows[0]);
            Assert.DoesNotContain("Guide line", shows[1]);
            Assert.Contains("nut queue: Pistachio (120), Pistachio (80)", shows[1]);
            Assert.Contains("Acorn (-10.7, 4.1)", shows[1]);
            Assert.Contains("ScoreText: \"1\"", shows[2]);
            Assert.Contains("hearts: [1.00 1.00 0.00]", shows[3]);
            Assert.Contains("Guide line (24 points) from (-12.0, 3.0)", touched[0]);
        }
    }

    [Fact]
    public void NutEffectsAndPowerups()
    {
        using (var play = new Play())
        {
            var shows = Play.Shows(play.Run("wait 0.5\n" + Shots(17) + "show\n" + Shots(8) + "show\n", "Game"));

            // The regex's dots skip newlines, so Explosion and then KillAllPowerupActivated must
            // both sit on the one sounds line, in that order.
            Assert.Matches("sounds: .*Explosion.*KillAllPowerupActivated", shows[0]);
            Assert.Contains("ScoreText: \"18\"", shows[0]);
            Assert.Contains("Puddle (", shows[0]);
            Assert.Contains("ClockPowerupActivated", shows[1]);
            Assert.Contains("clock: fill 0.49", shows[1]);
            Assert.Contains("Wall (", shows[1]);
        }
    }

    [Fact]
    public void PauseResumeRestartAndQuit()
    {
        using (var play = new Play())
        {
            // Five shows: paused after a 0.3 s draw, after the sound and music buttons, 0.5 s
            // after Resume, 0.5 s after Restart, and 1.2 s after Quit from a fresh pause.
            var shows = Play.Shows(play.Run("wait 0.5\nhold space 0.3\npress escape\nrelease escape\nwait 0.5\nshow\n"
                + "click SoundButton\nclick MusicButton\nshow\nclick ResumeButton\nwait 0.5\nshow\n"
                + "press space\nwait 0.3\npress escape\nrelease escape\nrelease space\nclick RestartButton\nwait 0.5\nshow\nclick PauseButton\nclick QuitButton\nwait 1.2\nshow\n", "Game"));

            Assert.Contains("open: PausePanel\nhearts: [1.00 1.00 1.00] (off screen)", shows[0]);
            Assert.Contains("icon SoundOff", shows[1]);
            Assert.Contains("icon MusicOff", shows[1]);
            Assert.Contains("open: none\nhearts: [1.00 1.00 1.00]\nnut queue: Pistachio (120), Pistachio (80)\n", shows[2]);
            // After Restart the queue leads with Acorn, where the round before led with Pistachio.
            Assert.Contains("nut queue: Acorn (120), Pistachio (80)\n", shows[3]);
            // The sling holds the nut the HUD shows, not the one held before Restart.
            Assert.Contains("Acorn (-12.0, 3.0)", shows[3]);
            // A draw paused into Restart leaves no aim guide in the new round.
            Assert.DoesNotContain("Guide line", shows[3]);
            Assert.StartsWith("Menu at", shows[4]);
        }

        using (var play = new Play())
        {
            // The crow beats its wings again after a pause, as the walkers do.
            var resumed = Play.Shows(play.Run("wait 0.5\n" + Shots(29) + "click PauseButton\nwait 0.5\nshow\nclick ResumeButton\nwait 0.5\nshow\n", "Game"));
            // Paused, the crow prints " still". By 0.5 s after Resume it has moved 1.3 to the
            // right, from -16.3 to -15.0; the comma after its position stands where " still" would
            // be.
            Assert.Contains("Crow (-16.3, 5.8) still", resumed[0]);
            Assert.Contains("Crow (-15.0, 5.8),", resumed[1]);
        }
    }

    [Fact]
    public void GameOverShowsKeepsAndPostsTheScore()
    {
        using (var server = new ScoreServer())
        using (var play = new Play { Server = server.Url })
        {
            // With global scores of 50, 30 and 0, a score of 1 ranks third, between Bob and Cy.
            server.Post("ann", "Ann", 50);
            server.Post("bob", "Bob", 30);
            server.Post("cy", "Cy", 0);
            var over = Play.Shows(play.Named("wait 0.5\n" + Shots(6) + "wait 45\nshow\nclick NextPageButton\nshow\nclick NextPageButton\nwait 0.5\nshow\n", true, "Game"));
            var later = Play.Shows(play.Run("click ProgressButton\nclick ScoresTab\nshow\nclick GlobalTab\nwait 0.5\nshow\n"));

            Assert.Contains("OverScore: \"1\"\n  OverNutsLabel: \"Nuts\"\n  OverNuts: \"6\"", over[0]);
            // Page two holds the local rows: the one game, dated and highlighted, then a row of
            // dashes for an empty slot.
            Assert.Matches(@"  1 \| \w+ \d+, \d{4} \| 1 \(highlighted\)\n  -- \| -- \| --", over[1]);
            Assert.Contains("  2 | Bob | 30\n  3 | Tester | 1 (highlighted)\n  4 | Cy | 0\n", over[2]);
            // Seen later from the Progress screen, the same local row is bold rather than
            // highlighted.
            Assert.Matches(@"  1 \| \w+ \d+, \d{4} \| 1 \(bold\)", later[0]);
            Assert.Contains("StatsRightValues: \"6\\n1\\n0\"", later[0]);
            Assert.Contains("  3 | Tester | 1 (highlighted)\n", later[1]);
        }
    }

    [Fact]
    public void AchievementsTrackedAndKept()
    {
        using (var play = new Play())
        {
            var game = Play.Shows(play.Named("wait 0.5\n" + Shots(2) + "wait 29.5\nshow\nwait 4\nshow\n", false, "Game"));
            var later = Play.Shows(play.Run("click ProgressButton\nwait 0.5\nshow\n"));

            // game[0] comes about 34 s in (0.5 + 2 × 1.99 + 29.5), with the popup open over the
            // game-over page; four seconds later, game[1] shows it closed.
            Assert.Contains("AchievementUnlocked", game[0]);
            Assert.Contains("open: GameOverPanel, OverStatsPage, AchievementPopup\n", game[0]);
            Assert.Contains("AchievementPopupTitle: \"That's Nuts!\"", game[0]);
            Assert.Contains("open: GameOverPanel, OverStatsPage\n", game[1]);
            // Two nuts fired, out of the hundred that Slinger asks for, give 2%.
            Assert.Contains("AchievementTitle: \"Slinger\"\n  AchievementDescription: \"Fire 100 nuts.\"\n  ProgressText: \"2%\"", later[0]);
            Assert.Matches("AchievementTitle: \"That's Nuts!\"\n.*\n  AchievementDate: \"Unlocked: ", later[0]);
        }
    }

    [Fact]
    public void TutorialStepsToTheEndAndIsMarkedSeen()
    {
        using (var play = new Play())
        {
            var shows = Play.Shows(play.Named("click SkipButton\nshow\nclick DeclineButton\nwait 9\nshow\n"
                + "hold space 0.8\nwait 7\nhold space 0.59\nwait 11.6\nhold space 0.39\nwait 5.75\nhold space 0.39\nwait 2\n"
                + "hold space 0.5\nwait 3\nhold space 0.5\nwait 6\nhold space 0.5\nwait 5\nhold space 0.5\nwait 5\nshow\n"
                + "wait 40\nshow\nwait 0.9\nhold space 1.2\nwait 3\nshow\nclick TutorialPlayButton\nwait 1\nshow\n", false, "Tutorial"));
            // A run from the menu afterwards goes straight to Game on PlayButton.
            var later = play.Run("click PlayButton\nwait 1.2\nshow\n");

            Assert.Contains("open: TutorialPanel, SkipPanel\n", shows[0]);
            Assert.Contains("TutorialText: \"Pull longer for a farther shot: the nut must land past the arrow.\"", shows[1]);
            Assert.Contains("TutorialText: \"Powerups fall by parachute. Shoot this one to collect an extra life!\"", shows[2]);
            // The first powerup falls unhit; the tutorial sends another.
            Assert.Contains("TutorialText: \"The powerup got away. Here comes another one: hit it!\"", shows[3]);
            Assert.Contains("LifePowerup (5.0, 13.2)", shows[3]);
            // With the extra life the count passes three hearts, and it prints in the overflow
            // form, [] x4.
            Assert.Contains("open: TutorialPanel, TutorialDonePanel\nhearts: [] x4", shows[4]);
            Assert.StartsWith("Game at", shows[5]);
            Assert.StartsWith("Game at", Play.Shows(later)[0]);
        }
    }

    [Fact]
    public void SceneryByTheme()
    {
        using (var play = new Play())
        {
            var menu = Play.Shows(play.Named("click SettingsButton\nset ThemeDropdown Winter\nset QualityDropdown High\nwait 0.5\nshow\n"));
            var game = Play.Shows(play.Run("wait 1\nshow\nwait 1\nshow\n", "Game"));

            Assert.Contains("weather: SnowWeather", menu[0]);
            Assert.Contains("GrassHigh (8 vertices), 240 instances", menu[0]);
            Assert.Contains("sky: #DCEAF4\nsun: 8000 K, intensity 0.90\nweather: SnowWeather\nground: top #DDE6EC, bottom #9AA8B4\n", game[0]);
            Assert.NotEqual(Line(game[0], "clouds at x:"), Line(game[1], "clouds at x:"));
        }
    }

    [Fact]
    public void Music()
    {
        using (var play = new Play())
        {
            var shows = Play.Shows(play.Named("wait 0.5\nshow\nwait 1.5\nshow\npress escape\nrelease escape\nwait 0.5\nshow\nwait 91\nshow\n"
                + "click QuitButton\nwait 0.5\nshow\nwait 1\nclick SettingsButton\nset MusicToggle off\nshow\n", false, "Game"));

            Assert.Contains("music: MusicSourceA playing at 0.5 s, volume 0.24, MusicSourceB stopped", shows[0]);
            // From 0.5 s to 2.0 s the volume rises from 0.24 to 0.70. Pausing brings it back to
            // 0.24 while playback time keeps running, 2.0 s and then 2.5 s.
            Assert.Contains("music: MusicSourceA playing at 2.0 s, volume 0.70,", shows[1]);
            Assert.Contains("music: MusicSourceA playing at 2.5 s, volume 0.24,", shows[2]);
            // 2.5 s plus the 91 s wait gives 93.5 s on A, with B started 0.5 s before the show and
            // both at 0.24.
            Assert.Contains("music: MusicSourceA playing at 93.5 s, volume 0.24, MusicSourceB playing at 0.5 s, volume 0.24", shows[3]);
            Assert.Contains("volume 0.33, MusicSourceB playing at 1.1 s, volume 0.33\n", shows[4]);
            Assert.Matches(@"music: MusicSourceA stopped at 0.0 s, volume [\d.]+, MusicSourceB stopped", shows[5]);
        }
    }

    [Fact]
    public void WorldUpdateLivesKeepsTheTutorialsLastLifeClampsAndEndsTheGameOnceAndRestartRefills()
    {
        using (var play = new Play())
        {
            var tutorial = Play.Shows(play.Named("wait 1\nhold space 0.8\nwait 7\nhold space 0.59\nwait 103\nshow\n", false, "Tutorial"));
            play.Run(ToGameOver + "wait 60\n", "Game");
            var stats = Play.Shows(play.Run("click ProgressButton\nclick ScoresTab\nshow\n"));

            // Three LifeLost entries while one heart stays full.
            Assert.Contains("LifeLost x3", tutorial[0]);
            Assert.Contains("open: TutorialPanel\nhearts: [1.00 0.00 0.00]\n", tutorial[0]);
            Assert.Contains("StatsLeftValues: \"1\\n00:30\"", stats[0]);
        }

        using (new TempPrefs())
        {
            try
            {
                var runner = new Runner(TextWriter.Null, TextWriter.Null);
                runner.Start("Game", 1);
                var world = Runner.Live<World>().Single();
                // Seven extra lives on top of three would make 10, but the show reads [] x9, so
                // the count is clamped at 9.
                for (int i = 0; i < 7; i++)
                {
                    world.UpdateLives(1);
                }
                runner.Frames(1);

                Assert.Contains("hearts: [] x9", runner.Show());
                // Restart brings the three hearts back from the overflow icon.
                world.Restart();
                runner.Frames(1);
                Assert.Contains("hearts: [1.00 1.00 1.00]\n", runner.Show());
                world.UpdateLives(-1);
                runner.Frames(60);
                Assert.Contains("hearts: [1.00 1.00 0.00]\n", runner.Show());
            }
            finally
            {
                // This sits in finally, so the next test starts from a reset engine even when an
                // assert here throws.
                EngineLoop.Reset();
            }
        }
    }

    [Fact]
    public void SceneryAndMusicTakeThemesAndSettingsAtTheirEdges()
    {
        using (new TempPrefs())
        {
            try
            {
                var runner = new Runner(TextWriter.Null, TextWriter.Null);
                runner.Start("Game", 1);
                var world = Runner.Live<World>().Single();
                var theme = world.CurrentTheme;
                // Trees from none up, one classification for all clutter but the landmark, foliage
                // clusters that quality truncates to nothing, and music with no fade-in.
                theme.treeCount = new Vector2Int(0, 10);
                foreach (var info in theme.clutterMeshes.Where(m => !m.unique))
                {
                    info.classification = 0;
                }
                foreach (var foliage in Runner.Live<Grass>())
                {
                    foliage.clusterSizeScale = new[] { 0.01f, 0.01f, 0.01f, 0.01f };
                }
                var music = Runner.Live<Music>().Single();
                music.fade = 0.0f;

                // SetTheme runs on a Task with a 20 s limit, so a theme build that never returns
                // fails the test instead of stalling the run.
                Assert.True(Task.Run(() => world.SetTheme(theme.type)).Wait(TimeSpan.FromSeconds(20)));
                music.Configure(false);
                runner.Frames(1);
                var show = runner.Show();
                Assert.Contains("Trees mesh", show);
                // With fade set to 0, the music starts at 0.70 at once, the level the Music test
                // reaches only after 2 s.
                Assert.Contains("music: MusicSourceA playing at 0.0 s, volume 0.70", show);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }
    }

    [Fact]
    public void ScoreUIRanksAcrossPagesAndFillsEmptySlots()
    {
        using (var server = new ScoreServer())
        using (var play = new Play { Server = server.Url })
        {
            for (int i = 1; i <= 10; i++)
            {
                // Player i posts i × 10, so Player10 ranks first with 100 and Player1 tenth with
                // 10; Tester's 0 comes eleventh.
                server.Post("p" + i, "Player" + i, i * 10);
            }
            var shows = Play.Shows(play.Named(ToGameOver + ToGlobalPage + "click ScrollUpButton\nwait 0.5\nshow\n", true, "Game"));

            // The last page holds rows 9 to 11 and then dashes for the empty slots, with scrolling
            // down turned off.
            Assert.Contains("  9 | Player2 | 20\n  10 | Player1 | 10\n  11 | Tester | 0 (highlighted)\n  -- | -- | --\n", shows[0]);
            Assert.Contains("ScrollDownButton: ScrollDownButtonIconDisabled, disabled", shows[0]);
            Assert.Contains("score rows:\n  1 | Player10 | 100\n", shows[1]);
            // After ScrollUp the controls come right after row 8, so a page holds eight rows.
            Assert.Contains("  8 | Player3 | 30\ncontrols:", shows[1]);
        }
    }

    [Fact]
    public void SettingsLoadShowsTheInfoForAnOlderVersionOrASeasonedPlayer()
    {
        // The popup opens on the first run for stored version 1, or for three games with a best
        // score of 300. A score of 299 or only two games keeps it shut, and in every case the
        // second run shows none.
        Assert.Equal(new[] { "open: InfoPopup", "open: none" }, Info(("version", 1)));
        Assert.Equal(new[] { "open: InfoPopup", "open: none" }, Info(("statGames", 3), ("scoreValue0", 300), ("scoreTime0", 1700000000)));
        Assert.Equal(new[] { "open: none", "open: none" }, Info(("statGames", 3), ("scoreValue0", 299), ("scoreTime0", 1700000000)));
        Assert.Equal(new[] { "open: none", "open: none" }, Info(("statGames", 2), ("scoreValue0", 300), ("scoreTime0", 1700000000)));
    }

    /// <summary>The open line of a first and a second menu run on these stored ints, the name and consent given.</summary>
    private static string[] Info(params (string Key, int Value)[] ints)
    {
        using (var play = new Play())
        {
            play.Store(ints.Select(p => (p.Key, (object)p.Value)).Append(("shareScoresConsent", 1)).Append(("localName", "Tester")).ToArray());
            return new[] { play.Run("show\n"), play.Run("show\n") }.Select(run => Line(Play.Shows(run)[0], "open:")).ToArray();
        }
    }

    private static string Shots(int count)
    {
        // Each shot holds space 0.39 s and then waits 1.6 s, so Shots(5) is 9.95 s of play.
        return string.Concat(Enumerable.Repeat("hold space 0.39\nwait 1.6\n", count));
    }

    private static string Line(string show, string start)
    {
        // First throws when no line starts with start, so a missing line fails the test.
        return show.Split('\n').First(line => line.StartsWith(start));
    }
}
