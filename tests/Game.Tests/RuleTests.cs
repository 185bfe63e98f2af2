using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths the jobs rest on, related cases grouped in one test each.
/// </summary>
public class RuleTests
{
    [Fact]
    public void SettingsAddGameRanksStrictlyAndKeepsTotalsAndBests()
    {
        using (new TempPrefs())
        {
            var settings = Settings.Instance;
            settings.ResetScores();
            var before = settings.Stats;
            int longest = before.longest + 100;
            int bounces = before.bounces + 10;

            // Every slot holds 0, so a 0 ties them all and does not enter.
            Assert.Equal(-1, settings.AddGame(Score(0, 1), 1, 0, bounces, longest));
            Assert.Equal(0, settings.AddGame(Score(300, 2), 2, 1, bounces - 5, longest - 50));
            Assert.Equal(0, settings.AddGame(Score(500, 3), 3, 2, 1, 1));
            Assert.Equal(1, settings.AddGame(Score(400, 4), 4, 3, 1, 1));
            // A newer score equal to a kept one ranks, and sorts, above it.
            Assert.Equal(1, settings.AddGame(Score(400, 5), 0, 0, 1, 1));

            var table = settings.HighScores.Select(s => (s.score, s.time));
            Assert.Equal(new[] { (500, 3), (400, 5), (400, 4), (300, 2), (0, 0), (0, 0), (0, 0), (0, 0) }, table);
            var after = settings.Stats;
            Assert.Equal(before.games + 5, after.games);
            Assert.Equal(before.nuts + 10, after.nuts);
            Assert.Equal(before.hits + 6, after.hits);
            Assert.Equal(longest, after.longest);
            Assert.Equal(bounces, after.bounces);
        }
    }

    [Fact]
    public void HighScoreCompareSortsHigherThenNewerFirst()
    {
        var high = Score(500, 1);
        var low = Score(400, 9);
        var newer = Score(500, 2);

        Assert.True(HighScore.Compare(high, low) < 0);
        Assert.True(HighScore.Compare(low, high) > 0);
        Assert.True(HighScore.Compare(newer, high) < 0);
        Assert.True(HighScore.Compare(high, newer) > 0);
        Assert.Equal(0, HighScore.Compare(high, Score(500, 1)));
    }

    [Fact]
    public void AchievementCompareOrdersIncompleteByPercentThenIdAndCompletedLastNewestFirst()
    {
        using (new TempPrefs())
        {
            var half = Progressed("05", 50);
            var quarter = Progressed("01", 25);
            var quarterLaterId = Progressed("02", 25);
            var doneOld = Completed("03", 100);
            var doneNew = Completed("04", 200);

            Assert.True(Achievement.Compare(half, quarter) < 0);
            Assert.True(Achievement.Compare(quarter, half) > 0);
            Assert.True(Achievement.Compare(quarter, quarterLaterId) < 0);
            Assert.True(Achievement.Compare(quarterLaterId, quarter) > 0);
            Assert.True(Achievement.Compare(doneOld, quarter) > 0);
            Assert.True(Achievement.Compare(quarter, doneOld) < 0);
            Assert.True(Achievement.Compare(doneNew, doneOld) < 0);
            Assert.True(Achievement.Compare(doneOld, doneNew) > 0);
        }
    }

    [Fact]
    public void AchievementProgressClampsRoundsDownAndNeverChangesOnceComplete()
    {
        var local = AccountType.Local;
        var thirds = Make("00", 3);
        // 50% of 3 increments rounds down to 1, so one more step gives 2 of 3, not completion.
        Assert.True(thirds.SetProgress(local, 50, false));
        Assert.False(thirds.IncrementProgress(local, 1, false));
        Assert.Equal(200.0 / 3, thirds.PercentCompleted, 6);
        Assert.True(thirds.SetProgress(local, -20, false));
        Assert.Equal(0, thirds.PercentCompleted);
        Assert.True(thirds.SetProgress(local, 150, false));
        Assert.Equal(100, thirds.PercentCompleted);
        Assert.True(thirds.IsCompleted);
        Assert.False(thirds.SetProgress(local, 10, false));
        Assert.Equal(100, thirds.PercentCompleted);

        var steps = Make("01", 4);
        Assert.False(steps.IncrementProgress(local, -2, false));
        Assert.Equal(0, steps.PercentCompleted);
        Assert.False(steps.IncrementProgress(local, 3, false));
        Assert.Equal(75, steps.PercentCompleted);
        // Past the last increment: clamped, and the completing step returns true.
        Assert.True(steps.IncrementProgress(local, 5, false));
        Assert.Equal(100, steps.PercentCompleted);
        Assert.False(steps.IncrementProgress(local, -1, false));
        Assert.Equal(100, steps.PercentCompleted);
    }

    [Fact]
    public void AccountCutsStoredNameAndTurnsEmptyNameIntoAnonymous()
    {
        using (new TempPrefs())
        {
            var fresh = new Account(AccountType.Local);
            Assert.StartsWith("lcl.", fresh.ID);
            Assert.False(fresh.HasName);
            Assert.Equal("Anonymous", fresh.SetName(""));
            Assert.True(fresh.HasName);
            Assert.Equal("Anonymous", PlayerPrefs.GetString("localName"));

            PlayerPrefs.SetString("localName", new string('n', 35));
            var stored = new Account(AccountType.Local);
            Assert.Equal(new string('n', 30), stored.Name);
            Assert.True(stored.HasName);
        }
    }

    [Fact]
    public void PlatformReportScoreCompletesEachThresholdOnlyWhenCrossed()
    {
        using (new TempPrefs())
        {
            var completed = new CompletedAchievements();
            // Ignored if another test set the achievements already.
            Platform.SetAchievements(Enumerable.Range(0, 16).Select(_ => new AchievementDefinition { increments = 1 }).ToArray());
            Platform.ClearHandlers();
            Platform.Authenticate();
            Platform.ResetAchievements();
            Platform.SetAchievementHandler(completed);
            try
            {
                Platform.ReportScore(0, 99);
                Assert.Empty(completed.Types);
                // 100 was reached before this game started, so nothing is crossed.
                Platform.ReportScore(100, 199);
                Assert.Empty(completed.Types);
                Platform.ReportScore(99, 200);
                Assert.Equal(new[] { AchievementType.Score100, AchievementType.Score200 }, completed.Types);
                Platform.ReportScore(499, 500);
                Assert.Equal(AchievementType.Score500, completed.Types.Last());
                Assert.Equal(3, completed.Types.Count);
            }
            finally
            {
                Platform.ClearHandlers();
                Platform.ResetAchievements();
            }
        }
    }

    [Fact]
    public void QuasiRandomIntDrawnValueFallsBackToBaseWhileOthersGain()
    {
        UnityEngine.Random.InitState(5);
        const int trials = 20000;
        int repeats = 0;
        int repeatsAfterReset = 0;
        for (var i = 0; i < trials; i++)
        {
            var thirds = Generator(0.3f, 1f / 3, 1f / 3, 1f / 3);
            var first = thirds.Generate();
            // Odds now 1/3 : 0.433 : 0.433, rescaled to 0.278 : 0.361 : 0.361.
            var second = thirds.Generate();
            repeats += second == first ? 1 : 0;
            thirds.Reset();
            repeatsAfterReset += thirds.Generate() == second ? 1 : 0;
        }
        Assert.InRange(repeats / (double)trials, 0.26, 0.30);
        Assert.InRange(repeatsAfterReset / (double)trials, 0.31, 0.36);

        // Without loss the odds never move, so each value gets its base share.
        var plain = Draws(Generator(0f, 0.5f, 0.3f, 0.2f), 50000);
        Assert.InRange(Share(plain, 0), 0.49, 0.51);
        Assert.InRange(Share(plain, 1), 0.29, 0.31);
        Assert.InRange(Share(plain, 2), 0.19, 0.21);

        // With loss 1 the common value gains 0.9 and clamps at 1 after each draw of the rare one,
        // so the rare one repeats with odds 0.1 / 1.1, yet gains share over its base 0.1.
        var quasi = Draws(Generator(1f, 0.9f, 0.1f), 50000);
        Assert.InRange(RepeatRate(quasi, 1), 0.08, 0.10);
        Assert.True(Share(quasi, 1) > 0.15, $"rare share {Share(quasi, 1)}");
    }

    [Fact]
    public void ObstaclesCheckObstacleAndSandwichReadTheGrid()
    {
        try
        {
            // Inactive, so World.Awake (which needs a whole scene) does not run.
            var worldObject = new GameObject("World");
            worldObject.SetActive(false);
            var world = worldObject.AddComponent<World>();
            world.size = 10; // 40 half-unit cells; x = 0 is cell 20.
            var obstacles = new GameObject("Obstacles").AddComponent<Obstacles>();
            obstacles.sandwichWidth = 3; // neighbours up to 2 cells away
            obstacles.poolSize = 2;
            obstacles.definitions = new[] { Definition(ObstacleType.Puddle, -1, 1), Definition(ObstacleType.Wall, 0, 0) };
            obstacles.Configure(world, false);

            obstacles.SpawnObstacle(ObstacleType.Puddle, 0f);    // cells 19 to 21
            obstacles.SpawnObstacle(ObstacleType.Puddle, 9.9f);  // cells 38 to 40; 40 is outside
            foreach (var x in new[] { -8f, -8f, -4f, -2f, 2f, 2.5f })
            {
                obstacles.SpawnObstacle(ObstacleType.Wall, x);   // cells 4 (twice), 12, 16, 24, 25
            }

            Assert.True(obstacles.CheckObstacle(ObstacleType.Puddle, -0.5f));
            Assert.True(obstacles.CheckObstacle(ObstacleType.Puddle, 0.9f));
            Assert.False(obstacles.CheckObstacle(ObstacleType.Puddle, -1f));
            Assert.False(obstacles.CheckObstacle(ObstacleType.Puddle, 1f));
            Assert.True(obstacles.CheckObstacle(ObstacleType.Puddle, 9.9f));
            Assert.False(obstacles.CheckObstacle(ObstacleType.Wall, 0f));
            Assert.True(obstacles.CheckObstacle(ObstacleType.Wall, -4f));
            Assert.False(obstacles.CheckObstacle(ObstacleType.Puddle, 10f));
            Assert.False(obstacles.CheckObstacle(ObstacleType.Puddle, -10.5f));

            Assert.True(obstacles.CheckSandwich(-8f));    // two walls in one cell
            Assert.False(obstacles.CheckSandwich(-7f));   // a wall on one side only
            Assert.False(obstacles.CheckSandwich(-4f));   // a lone wall
            Assert.True(obstacles.CheckSandwich(-3f));    // walls two cells away on both sides
            Assert.False(obstacles.CheckSandwich(-3.5f)); // the right wall is three cells away
            Assert.True(obstacles.CheckSandwich(2.5f));   // a wall here and one beside it
            Assert.False(obstacles.CheckSandwich(7f));    // no wall near
            Assert.False(obstacles.CheckSandwich(10f));
            Assert.False(obstacles.CheckSandwich(-10.5f));

            // With all 64 layers taken, a spawn first releases the obstacle in layer 0, the puddle at 0.
            for (var i = 0; i < 57; i++)
            {
                obstacles.SpawnObstacle(ObstacleType.Puddle, 7f);
            }
            Assert.False(obstacles.CheckObstacle(ObstacleType.Puddle, -0.5f));
        }
        finally
        {
            EngineLoop.Reset();
        }
    }

    private static HighScore Score(int score, int time)
    {
        return new HighScore { score = score, time = time };
    }

    private static Achievement Make(string id, int increments)
    {
        return new Achievement(AchievementType.Slinger, id, new AchievementDefinition { increments = increments });
    }

    private static Achievement Progressed(string id, double percent)
    {
        var achievement = Make(id, 4);
        achievement.SetProgress(AccountType.Local, percent, false);
        return achievement;
    }

    /// <summary>A completed achievement with a known finish time, loaded from its PlayerPrefs keys.</summary>
    private static Achievement Completed(string id, int time)
    {
        PlayerPrefs.SetInt("localAProgress" + id, 1);
        PlayerPrefs.SetInt("localAUpdate" + id, time);
        var achievement = Make(id, 1);
        achievement.LoadLocal();
        return achievement;
    }

    private static QuasiRandomInt Generator(float loss, params float[] odds)
    {
        var generator = new QuasiRandomInt(odds.Length, loss);
        for (var i = 0; i < odds.Length; i++)
        {
            generator.SetInitial(i, odds[i]);
        }
        return generator;
    }

    private static int[] Draws(QuasiRandomInt generator, int count)
    {
        return Enumerable.Range(0, count).Select(_ => generator.Generate()).ToArray();
    }

    private static double Share(int[] draws, int value)
    {
        return draws.Count(d => d == value) / (double)draws.Length;
    }

    /// <summary>How often a draw of the value is followed by the same value.</summary>
    private static double RepeatRate(int[] draws, int value)
    {
        var after = Enumerable.Range(1, draws.Length - 1).Where(i => draws[i - 1] == value).ToArray();
        return after.Count(i => draws[i] == value) / (double)after.Length;
    }

    private static ObstacleDefinition Definition(ObstacleType type, int from, int to)
    {
        var prefab = new GameObject(type.ToString());
        prefab.SetActive(false);
        prefab.AddComponent<MeshFilter>();
        var obstacle = prefab.AddComponent<Obstacle>();
        obstacle.type = type;
        obstacle.meshes = new[] { new Mesh() };
        return new ObstacleDefinition { prefab = prefab, thickness = new Vector2Int(from, to), depth = 1f, duration = 10f };
    }

    private sealed class CompletedAchievements : IAchievementHandler
    {
        public List<AchievementType> Types { get; } = new List<AchievementType>();

        public void AchievementCompleted(Achievement achievement)
        {
            Types.Add(achievement.Type);
        }
    }

    /// <summary>Points PlayerPrefs at a new temporary folder, and back at the previous one on Dispose.</summary>
}
