/*
 * Plays whole runs through Play and checks caging and the key sequence that squashes caged people.
 * Each test drags people onto cage 1's centre at (-6.5, 2.5), presses Space to start the sequence,
 * and types the keys the display shows. Results are read from two places: the audio lines in the
 * log that each Do returns, and the Screen parsed from the show command. Every test builds its own
 * Play, and the using statement disposes it, which puts the console back and deletes the prefs
 * file.
 */
using System;
using Xunit;

/// <summary>Caging people and the quick-time event that squashes them.</summary>
public class CageTests
{
    [Fact]
    public void ADraggedPersonCountsOnceLetGo()
    {
        using Play play = Play.Game();
        Person person = play.Show().People[0];
        // The press and the move are sent without an up, so the person is still held over the cage
        // and the count must stay at zero.
        play.Do(FormattableString.Invariant($"down {person.X} {person.Y}"), "move -6.5 2.5");
        Assert.Equal("0 / 1", play.Show()["Cage 1 Count"]);

        // Only the release counts the person, and the log of that same Do carries the cageInside
        // sound.
        Assert.Contains("audio: cageInside", play.Do("up"));
        Screen screen = play.Show();
        Assert.Equal("1 / 1", screen["Cage 1 Count"]);
        // Cage 2 keeps its zero, so a drop is counted only by the cage under the pointer.
        Assert.Equal("0 / 1", screen["Cage 2 Count"]);
    }

    [Fact]
    public void OneMoreThanTheCapacityBreaksTheCage()
    {
        using Play play = Play.Game();
        // Waits, in steps of 0.1 s, until two people are on screen; at score 0 the cage holds one.
        Person[] people = play.WaitForPeople(2).People;
        play.DragIntoCage1(people[0]);
        // The screen is read again because the second person may have walked since the first read,
        // and the press lands on the coordinates that were shown.
        Assert.Contains("audio: cageBreak", play.DragIntoCage1(play.Show().People[1]));
        Screen screen = play.Show();
        Assert.Equal("broken cage", screen.Sprite("Cage 1"));
        // A broken cage prints no count line, so the indexer returns null.
        Assert.Null(screen["Cage 1 Count"]);
    }

    [Fact]
    public void APersonWhoWalksOutFreesThePlace()
    {
        // A run where someone else walks in and breaks the cage first is played again.
        for (int attempt = 0; attempt < 3; attempt++)
        {
            using Play play = Play.Game();
            play.DragIntoCage1(play.Show().People[0]);
            Screen screen = play.Show();
            Assert.Equal("1 / 1", screen["Cage 1 Count"]);
            // The cage is 3 wide and a person 1, so they part 2 from the cage's centre.
            for (int i = 0; i < 300 && screen["Cage 1 Count"] != null
                && Math.Abs(screen.People[0].X + 6.5f) < 2.02f && Math.Abs(screen.People[0].Y - 2.5f) < 2.02f; i++)
                screen = new Screen(play.Do("wait 0.1", "show"));
            // The using statement disposes this run before the next attempt starts.
            if (screen["Cage 1 Count"] == null) continue;
            Assert.Equal("0 / 1", screen["Cage 1 Count"]);
            return;
        }
        Assert.Fail("the cage broke in every run");
    }

    [Fact]
    public void TypingTheShownKeysSquashesThePeopleInTheCageForScore()
    {
        using Play play = Play.Game();
        play.DragIntoCage1(play.Show().People[0]);
        // Space starts the sequence only because the cage now holds someone (compare the
        // empty-cage test at the end).
        play.Do("key Space");
        Screen shown = play.Show();
        // A fresh sequence shows its key at full alpha.
        Assert.Equal(1f, shown.Image("Cage 1 Key").Alpha, 0.02f);
        Assert.NotNull(shown.Image("Cage 1 Next Key"));

        // TypeShownKeys presses each shown key, mapping 1 and 2 to Alpha1 and Alpha2, until the
        // display hides.
        Assert.Contains("audio: squash", play.TypeShownKeys().log);
        Screen after = play.Show();
        // Typed at once: each person is worth the most the timing gives.
        Assert.Equal("Score: 5", after["Score"]);
        // Squashed people leave the people count, so it returns to 0 out of 20.
        Assert.Equal("0 / 20 People", after["People"]);
        Assert.Empty(after.People);
        Assert.Equal("dying people", after.Sprite("Cage 1 Dying People"));
        // After 0.8 s the dying sprite is gone.
        play.Do("wait 0.8");
        Assert.Null(play.Show().Sprite("Cage 1 Dying People"));
    }

    [Fact]
    public void AWrongKeyBreaksTheCageWhichALongerSequenceMendsAfterTheCooldown()
    {
        using Play play = Play.Game();
        play.DragIntoCage1(play.Show().People[0]);
        play.Do("key Space");
        string expected = play.Show().Image("Cage 1 Key").Sprite;
        // W is pressed when Q is expected and Q otherwise, so the key is always wrong.
        Assert.Contains("audio: cageBreak", play.Do(expected == "Q" ? "key W" : "key Q"));
        Screen broken = play.Show();
        Assert.Equal("broken cage", broken.Sprite("Cage 1"));
        Assert.Null(broken["Cage 1 Count"]);
        Assert.Null(broken.Image("Cage 1 Key"));

        // While the cage is broken, Space starts no sequence.
        play.Do("key Space");
        Assert.Null(play.Show().Image("Cage 1 Key"));

        // After 10 s the cooldown has passed, Space starts the mending sequence, and it takes four
        // keys.
        play.Do("wait 10", "key Space");
        Assert.Equal(4, play.TypeShownKeys().keys);
        Screen mended = play.Show();
        Assert.Equal("cage", mended.Sprite("Cage 1"));
        Assert.NotNull(mended["Cage 1 Count"]);
        // Mending adds no score.
        Assert.Equal("Score: 0", mended["Score"]);
    }

    [Fact]
    public void TheKeyFadesWithItsTimerAndBreaksTheCageWhenItRunsOut()
    {
        using Play play = Play.Game();
        play.DragIntoCage1(play.Show().People[0]);
        play.Do("key Space", "wait 2.5");
        // Alpha is near 0.6 after 2.5 s and near 0.22 after 4.85 s, and the cage breaks within the
        // next 0.1 s.
        Assert.InRange(play.Show().Image("Cage 1 Key").Alpha, 0.55f, 0.65f);
        play.Do("wait 2.35");
        Assert.InRange(play.Show().Image("Cage 1 Key").Alpha, 0.2f, 0.25f);
        Assert.Contains("audio: cageBreak", play.Do("wait 0.1"));
        Assert.Equal("broken cage", play.Show().Sprite("Cage 1"));
    }

    [Fact]
    public void SpaceWithAnEmptyIntactCageDoesNothing()
    {
        using Play play = Play.Game();
        // The cage is empty and intact, so no key appears.
        play.Do("key Space");
        Assert.Null(play.Show().Image("Cage 1 Key"));
    }
}
