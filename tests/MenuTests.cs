using Xunit;

public class MenuTests
{
    [Fact]
    public void ButtonsLoadTheirScenesWithAClick()
    {
        using Play play = new Play();
        Assert.Equal("Play", play.Show()["Play"]);

        Assert.Contains("audio: buttonClick", play.Do("click Credits"));
        Screen credits = play.Show();
        Assert.Equal("Credits", credits["Credits Text"]);
        Assert.Null(credits["Play"]);

        Assert.Contains("audio: buttonClick", play.Do("click MainMenu"));
        Assert.Equal("Credits", play.Show()["Credits"]);

        Assert.Contains("audio: buttonClick", play.Do("click Play"));
        Screen game = play.Show();
        Assert.Equal("Score: 0", game["Score"]);
        Assert.Null(game["Play"]);
    }

    [Fact]
    public void QuitEndsTheLoop()
    {
        using Play play = new Play();
        Assert.Contains("audio: buttonClick", play.Do("click Quit"));
        Assert.True(play.Ended);
    }
}
