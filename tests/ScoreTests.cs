/*
 * Checks scoring rules by calling the live GameManager and RoadManager directly, found with
 * Object.FindObjectOfType, then reading the screen and log through Play. It checks the best score
 * stored in PlayerPrefs, the R key unlocking at 500 points, cage capacity, sequence length, spawn
 * and cooldown steps, and the road's limit.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The high score, key unlocks, the difficulty ramp and the road's limit.</summary>
public class ScoreTests
{
    /// <summary>
    /// Looked up on each use, since a scene load replaces the manager.
    /// </summary>
    static GameManager Manager => Object.FindObjectOfType<GameManager>();

    [Fact]
    public void ABestScoreShowsAndSurvivesAReloadAndANewRun()
    {
        // A file shared by two runs; Play deletes only a file it made, so the finally block
        // removes this one.
        string prefs = Path.GetTempFileName();
        try
        {
            using (Play play = Play.Game(prefs))
            {
                Manager.AddScore(7);
                Assert.Equal("Highest Score: 7", play.Show()["High Score"]);
                // Build index 1 is the game scene; the load takes effect at the end of the next
                // frame, which the wait of 0.05 s covers.
                SceneManager.LoadScene(1);
                Screen reloaded = new Screen(play.Do("wait 0.05", "show"));
                Assert.Equal("Score: 0", reloaded["Score"]);
                Assert.Equal("Highest Score: 7", reloaded["High Score"]);
            }
            using (Play again = Play.Game(prefs))
            {
                // A new run on the same file reads the best of 7 back, so it was saved.
                Assert.Equal("Highest Score: 7", again.Show()["High Score"]);
                Manager.AddScore(3);
                // A lower total of 3 leaves the best at 7.
                Assert.Equal("Highest Score: 7", again.Show()["High Score"]);
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    [Fact]
    public void RIsIgnoredBelowFiveHundredPointsAndAKeyFromThen()
    {
        using Play play = Play.Game();
        Manager.AddScore(499);
        play.DragIntoCage1(play.WaitForPeople(1).People[0]);
        play.Do("key Space");
        string expected = play.Show().Image("Cage 1 Key").Sprite;
        // Guards the premise that R is not the shown key, so pressing R later can only be right by
        // accident if this fails.
        Assert.NotEqual("R", expected);
        string log = play.Do("key R");
        Assert.DoesNotContain("Correct!", log);
        Assert.DoesNotContain("Wrong key!", log);
        // At 499 points, R is ignored: no Correct! or Wrong key! is logged, and the shown key
        // stays.
        Assert.Equal(expected, play.Show().Image("Cage 1 Key").Sprite);

        Manager.AddScore(1);
        // At 500 points, R counts as a key, and since it is not the shown one it breaks the cage.
        Assert.Contains("audio: cageBreak", play.Do("key R"));
        Assert.Equal("broken cage", play.Show().Sprite("Cage 1"));
    }

    [Fact]
    public void CagesGrowEveryTenPointsUpToTen()
    {
        using Play play = Play.Game();
        Manager.AddScore(9);
        Assert.Equal("0 / 1", play.Show()["Cage 1 Count"]);
        Manager.AddScore(1);
        Screen screen = play.Show();
        // 10 points raise both cages from 1 to 2.
        Assert.Equal("0 / 2", screen["Cage 1 Count"]);
        Assert.Equal("0 / 2", screen["Cage 2 Count"]);
        Manager.AddScore(1000);
        // 1010 points stop at 10.
        Assert.Equal("0 / 10", play.Show()["Cage 1 Count"]);
    }

    [Fact]
    public void SequencesGrowEveryFifteenPointsUpToEight()
    {
        using Play play = Play.Game();
        Manager.AddScore(14);
        // At 14 points a sequence is 3 keys; the squash adds 5, giving 19, which is past 15, so
        // the next is 4.
        Assert.Equal(3, Squash(play));
        Assert.Equal("Score: 19", play.Show()["Score"]);
        Assert.Equal(4, Squash(play));
        Manager.AddScore(1000);
        // A large score caps the length at 8.
        Assert.Equal(8, Squash(play));
    }

    [Fact]
    public void SpawnsAndCageCooldownsQuickenEveryFivePointsTowardTheirTargets()
    {
        using Play play = Play.Game();
        Assert.InRange(SpawnInterval(play), 1.99f, 2.05f);
        Manager.AddScore(4);
        // Do with no commands returns only what AddScore logged, and 4 points change no cooldown.
        Assert.Empty(Cooldowns(play.Do()));
        Manager.AddScore(1);
        // At 5 points both cages log 9.25, and spawns come about 1.78 s apart instead of 2.
        Assert.Equal(new[] { 9.25f, 9.25f }, Cooldowns(play.Do()));
        Assert.InRange(SpawnInterval(play), 1.76f, 1.81f);
        Manager.AddScore(1000);
        // 1024 points bring the cooldown to its target of 5 and the interval to about 0.5 s.
        Assert.Equal(5f, Cooldowns(play.Do()).Last(), 0.005f);
        Assert.InRange(SpawnInterval(play), 0.49f, 0.54f);
    }

    [Fact]
    public void TheRoadLosesAboveFiveNeverCountsUnderZeroAndResets()
    {
        using Play play = Play.Game();
        RoadManager road = Object.FindObjectOfType<RoadManager>();
        road.AddToRoad(2);
        road.RemoveFromRoad(5);
        // Removing more than the road holds stops at 0, not at -3.
        Assert.Equal("0 / 5", play.Show()["Road"]);
        road.AddToRoad(5);
        // Five on the road is the limit and not yet a loss; the sixth shows 6 / 5 and Retry.
        Assert.Null(play.Show()["Retry"]);
        road.AddToRoad();
        Screen lost = play.Show();
        Assert.Equal("6 / 5", lost["Road"]);
        Assert.Equal("Retry", lost["Retry"]);
        // Resetting clears the count and the lose screen.
        road.ResetRoadState();
        Screen reset = play.Show();
        Assert.Equal("0 / 5", reset["Road"]);
        Assert.Null(reset["Retry"]);
    }

    [Fact]
    public void ResettingTheGameManagerClearsTheRunButKeepsTheBest()
    {
        using Play play = Play.Game();
        Manager.AddScore(7);
        Manager.ResetGameManager();
        Screen screen = play.Show();
        Assert.Equal("Score: 0", screen["Score"]);
        Assert.Equal("Highest Score: 7", screen["High Score"]);
        // The score and people count are cleared, while the best of 7 is kept.
        Assert.Equal("0 / 20 People", screen["People"]);
    }

    /// <summary>Drags the first person into cage 1 and types its sequence; returns its length.</summary>
    static int Squash(Play play)
    {
        // WaitForPeople makes sure someone is on screen, since a squash may have just emptied it.
        play.DragIntoCage1(play.WaitForPeople(1).People[0]);
        play.Do("key Space");
        return play.TypeShownKeys().keys;
    }

    /// <summary>The cages' cooldowns, as their adjustments log them.</summary>
    static float[] Cooldowns(string log) =>
        Regex.Matches(log, @"new qteCooldown=(\S+) ").Select(m => float.Parse(m.Groups[1].Value)).ToArray();

    /// <summary>Seconds between the next two spawns, as the counter-up sound tells.</summary>
    static float SpawnInterval(Play play)
    {
        int first = -1;
        // Each wait of 0.016 s is counted as one frame of Host.FrameSeconds; the result is NaN
        // when two spawns don't happen within 300 steps.
        for (int frame = 0; frame < 300; frame++)
            if (play.Do("wait 0.016").Contains("audio: counterUp"))
            {
                if (first >= 0) return (frame - first) * Host.FrameSeconds;
                first = frame;
            }
        return float.NaN;
    }
}
