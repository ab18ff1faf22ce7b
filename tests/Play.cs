// Plays the game as the program joins it: the example's host and scenes, typed commands in, the
// log and the screen (the show command) out. PlayerPrefs points at a file of the test's own.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The engine and the console are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

sealed class Play : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly string ownPrefs;
    readonly Host host;

    public Play(string prefsFile = null)
    {
        if (prefsFile == null) prefsFile = ownPrefs = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.prefs");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        Console.SetOut(log);
        host = new Host();
    }

    /// <summary>A run on the game scene, through the menu's Play button.</summary>
    public static Play Game(string prefsFile = null)
    {
        Play play = new Play(prefsFile);
        play.Do("click Play", "wait 0.5");
        return play;
    }

    public bool Ended => host.Ended;

    /// <summary>Runs the commands; returns all printed since the last call.</summary>
    public string Do(params string[] commands)
    {
        foreach (string command in commands) host.Execute(command);
        string printed = log.ToString();
        log.GetStringBuilder().Clear();
        return printed;
    }

    public Screen Show() => new Screen(Do("show"));

    public Screen WaitForPeople(int count)
    {
        Screen screen = Show();
        for (int i = 0; i < 100 && screen.People.Length < count; i++) screen = new Screen(Do("wait 0.1", "show"));
        Assert.True(screen.People.Length >= count, screen.Text);
        return screen;
    }

    public string Drag(Person person, float x, float y) =>
        Do(FormattableString.Invariant($"down {person.X} {person.Y}"), FormattableString.Invariant($"move {x} {y}"), "up");

    public string DragIntoCage1(Person person) => Drag(person, -6.5f, 2.5f);

    /// <summary>Types the key that cage 1's display shows until it hides.</summary>
    public (int keys, string log) TypeShownKeys()
    {
        string printed = "";
        int keys = 0;
        for (Image key; (key = Show().Image("Cage 1 Key")) != null && keys < 20; keys++)
            printed += Do("key " + (key.Sprite is "1" or "2" ? "Alpha" + key.Sprite : key.Sprite));
        return (keys, printed);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        if (ownPrefs != null) File.Delete(ownPrefs);
    }
}

record Person(string Type, string Colour, float X, float Y);

record Image(string Sprite, float Alpha);

/// <summary>What one show command printed.</summary>
sealed class Screen
{
    public readonly string Text;

    public Screen(string text) => Text = text;

    /// <summary>The text of the object of that name, or null when it isn't shown.</summary>
    public string this[string name] => Line(name, "\"(.*)\"")?.Groups[1].Value;

    public string Sprite(string name) => Line(name, "sprite (.+?), colour .*")?.Groups[1].Value;

    public Image Image(string name) =>
        Line(name, "image (.+), alpha (.+)") is Match m ? new Image(m.Groups[1].Value, Number(m.Groups[2].Value)) : null;

    public Person[] People => Regex.Matches(Text, @"^(\w+)\(Clone\): sprite .+?, colour \((.+?)\), at \((.+?), (.+?)\)\r?$", RegexOptions.Multiline)
        .Select(m => new Person(m.Groups[1].Value, m.Groups[2].Value, Number(m.Groups[3].Value), Number(m.Groups[4].Value))).ToArray();

    Match Line(string name, string rest)
    {
        Match m = Regex.Match(Text, $@"^{Regex.Escape(name)}: {rest}\r?$", RegexOptions.Multiline);
        return m.Success ? m : null;
    }

    static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
}
