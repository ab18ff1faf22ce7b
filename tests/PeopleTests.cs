/*
 * Checks how people spawn, walk, idle, roam, push each other apart and die. It also checks the
 * game's loss when the on-screen count goes past 20, and the lose screen's buttons. Tests that can
 * be spoiled by another person wandering near are repeated with fresh runs. Positions come from
 * the people lines of show, and the order of People is taken as spawn order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Spawning, roaming, the Old people's lifespan and the on-screen limit.</summary>
public class PeopleTests
{
    [Fact]
    public void TheFirstFrameSpawnsOnePersonAtTheRightEdge()
    {
        using Play play = new Play();
        // Exactly one counterUp sound plays in the first half second of the game.
        Assert.Single(Regex.Matches(play.Do("click Play", "wait 0.5"), "audio: counterUp"));
        Screen screen = play.Show();
        Assert.Equal("1 / 20 People", screen["People"]);
        Person person = Assert.Single(screen.People);
        // The first person appears between 8.6 and 8.9 on x.
        Assert.InRange(person.X, 8.6f, 8.9f);
        Assert.InRange(person.Y, -3f, 3f);
    }

    [Fact]
    public void NoFatPersonWhileNoCageHasTwoFreePlaces()
    {
        // Repeated over three runs, because which types spawn differs from run to run (the Old
        // test relies on this too).
        for (int run = 0; run < 3; run++)
        {
            using Play play = Play.Game();
            // With no one caged, 42 s yields 21 people, and each cage's capacity of one never
            // leaves two free places.
            Person[] people = new Screen(play.Do("wait 42", "show")).People;
            Assert.Equal(21, people.Length);
            Assert.DoesNotContain(people, p => p.Type == "Fat");
        }
    }

    [Fact]
    public void APersonWalksToTheCentreThenIdlesAndRoams()
    {
        // A run where someone else comes near the first person before it arrives is played again.
        for (int attempt = 0; attempt < 3; attempt++)
        {
            using Play play = Play.Game();
            List<Person> path = new List<Person>();
            bool disturbed = false, stopped = false;
            // Samples every 0.05 s for at most 7.5 s; the person has stopped once two samples are
            // equal, because record equality compares type, colour and both coordinates.
            for (int i = 0; i < 150 && !stopped; i++)
            {
                Person[] people = new Screen(play.Do("wait 0.05", "show")).People;
                // Anyone within 1.5 on both axes of the first person marks the run as disturbed,
                // and that run is tried again.
                disturbed |= people.Skip(1).Any(p => Math.Abs(p.X - people[0].X) < 1.5f && Math.Abs(p.Y - people[0].Y) < 1.5f);
                stopped = path.Count > 0 && people[0] == path.Last();
                path.Add(people[0]);
            }
            if (disturbed) continue;

            Person arrival = path.Last();
            Assert.True(stopped);
            Assert.InRange(arrival.X, -0.15f, 0.15f);
            // The walk keeps one y and never moves right.
            Assert.All(path, p => Assert.Equal(path[0].Y, p.Y));
            Assert.True(path.Zip(path.Skip(1)).All(step => step.Second.X <= step.First.X));

            // After another 0.3 s the person is still idle at the arrival point.
            play.Do("wait 0.3");
            Assert.Equal(arrival, play.Show().People[0]);
            bool roamed = false;
            for (int i = 0; i < 100 && !roamed; i++)
            {
                Person now = new Screen(play.Do("wait 0.1", "show")).People[0];
                // Counts as roaming once the distance from arrival, |dx| + |dy|, goes over 0.2
                // within 10 s.
                roamed = Math.Abs(now.X - arrival.X) + Math.Abs(now.Y - arrival.Y) > 0.2f;
            }
            Assert.True(roamed);
            return;
        }
        Assert.Fail("every run was disturbed");
    }

    [Fact]
    public void PeopleWhoTouchArePushedApart()
    {
        using Play play = Play.Game();
        Person[] people = play.WaitForPeople(2).People;
        // Dropped in the walker's way: it walks into the other, then both are pushed apart and stop.
        play.Drag(people[1], people[0].X - 1.6f, people[0].Y);
        play.Do("wait 0.3");
        Person[] now = play.Show().People;
        // A person is 1 wide, so a gap of 1.11 to 1.3 means they were pushed to just past
        // touching.
        Assert.InRange(now[0].X - now[1].X, 1.11f, 1.3f);
    }

    [Fact]
    public void OldPeopleDieAfterTheirLifespan()
    {
        Play play = null;
        Person old = null;
        // Up to 100 fresh runs are made until the first screen shows exactly one Old person; each
        // earlier run is disposed first so the console and prefs are reset.
        for (int attempt = 0; attempt < 100 && old == null; attempt++)
        {
            play?.Dispose();
            play = Play.Game();
            old = play.Show().People.SingleOrDefault(p => p.Type == "Old");
        }
        using (play)
        {
            Assert.NotNull(old);
            Assert.Equal("1.00, 1.00, 1.00, 1.00", old.Colour);
            // Still white at 29 s, yet black by 30.1 s.
            play.Do("wait 29");
            Assert.Equal("1.00, 1.00, 1.00, 1.00", play.Show().People[0].Colour);
            play.Do("wait 1.1");
            Person dead = play.Show().People[0];
            Assert.Equal("0.00, 0.00, 0.00, 1.00", dead.Colour);

            play.Drag(dead, dead.X + 3f, dead.Y + 1f);
            // A dead person can't be dragged, so it stays where it was.
            Assert.Equal(dead, play.Show().People[0]);
        }
    }

    [Fact]
    public void TheTwentyFirstPersonLosesAndTheLoseScreenLeads()
    {
        using Play play = Play.Game();
        Assert.Null(play.Show()["Retry"]);
        Screen before = null, screen = play.Show();
        // Waits in steps of 0.1 s, for at most 50 s, until the Retry button shows; before holds
        // the screen from the step just prior.
        for (int i = 0; i < 500 && screen["Retry"] == null; i++)
        {
            before = screen;
            screen = new Screen(play.Do("wait 0.1", "show"));
        }
        Assert.Equal("20 / 20 People", before["People"]);
        Assert.Equal("21 / 20 People", screen["People"]);
        Assert.Equal("Score: 0", screen["Final Score"]);
        Assert.Equal("Highest Score: 0", screen["Final High Score"]);
        // Spawning stops once the run is lost.
        Assert.DoesNotContain("audio: counterUp", play.Do("wait 5"));

        Screen retried = new Screen(play.Do("click Retry", "wait 0.5", "show"));
        Assert.Equal("1 / 20 People", retried["People"]);
        Assert.Null(retried["Retry"]);

        // 42 s brings the retried run to its lose screen again, and its MainMenu button leads to
        // the menu.
        play.Do("wait 42", "click MainMenu", "wait 0.5");
        Assert.Equal("Play", play.Show()["Play"]);
    }
}
