/*
 * Starts on the menu scene, with no click on Play, and checks that each button plays its click
 * sound at once but acts only after a short wait.
 */
using Xunit;

public class MenuTests
{
    [Fact]
    public void ButtonsLoadTheirScenesWithAClick()
    {
        using Play play = new Play();
        Assert.Equal("Play", play.Show()["Play"]);

        Assert.Contains("audio: buttonClick", play.Do("click Credits"));
        // The scene is unchanged right after the click.
        Assert.Equal("Play", play.Show()["Play"]); // the click plays out before the switch
        Screen credits = new Screen(play.Do("wait 0.5", "show"));
        Assert.Equal("Credits", credits["Credits Text"]);
        Assert.Null(credits["Play"]);

        Assert.Contains("audio: buttonClick", play.Do("click MainMenu"));
        // Back on the main menu, its Credits button shows.
        Assert.Equal("Credits", new Screen(play.Do("wait 0.5", "show"))["Credits"]);

        Assert.Contains("audio: buttonClick", play.Do("click Play"));
        Screen game = new Screen(play.Do("wait 0.5", "show"));
        Assert.Equal("Score: 0", game["Score"]);
        Assert.Null(game["Play"]);
    }

    [Fact]
    public void QuitEndsTheLoop()
    {
        using Play play = new Play();
        Assert.Contains("audio: buttonClick", play.Do("click Quit"));
        // Quit is requested only after the click's delay.
        Assert.False(play.Ended);
        play.Do("wait 0.5");
        Assert.True(play.Ended);
    }
}
