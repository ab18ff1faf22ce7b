// The host: does the engine's part for the game in src/ on the stand-in in stubs/. It loads scene 0
// of the build settings (Scenes.cs), runs frames of 1/60 s and reads one command a line from
// standard input as the keyboard, the mouse and the screen (see README.md).
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

Host host = new Host();
for (string line; !host.Ended && (line = Console.ReadLine()) != null;) host.Execute(line);

public sealed class Host
{
    public const float FrameSeconds = 1f / 60f;

    /// <summary>Frames each input command runs: a key is let go after the first, and a dragged body
    /// gets at least one physics step.</summary>
    const int InputFrames = 3;

    Vector3 mouse;

    public Host()
    {
        Engine.Start(Scenes.Build);
        Frames(1);
    }

    public bool Ended => Engine.QuitRequested;

    public void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "wait" when words.Length == 2 && TryNumber(words[1], out float seconds):
                Frames(Math.Max(1, (int)Math.Round(seconds / FrameSeconds)));
                break;
            case "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key) && Enum.IsDefined(key):
                Input.SetKey(key, true);
                Frames(1);
                Input.SetKey(key, false);
                Frames(InputFrames - 1);
                break;
            case "down" or "move" when words.Length == 3 && TryNumber(words[1], out float x) && TryNumber(words[2], out float y):
                Mouse(true, Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f)));
                break;
            case "up" when words.Length == 1:
                Mouse(false, mouse);
                break;
            case "click" when words.Length == 2:
                Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.gameObject.name == words[1]);
                if (button == null) Console.WriteLine($"no button {words[1]} shown");
                else button.onClick();
                Frames(InputFrames);
                break;
            case "show" when words.Length == 1:
                Frames(1);
                Show();
                break;
            default:
                Console.WriteLine($"cannot read: {line}");
                break;
        }
    }

    static bool TryNumber(string word, out float value) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    void Frames(int count)
    {
        for (int i = 0; i < count && !Ended; i++) Engine.Frame(FrameSeconds);
    }

    void Mouse(bool down, Vector3 screenPoint)
    {
        mouse = screenPoint;
        Input.SetMouse(down, screenPoint);
        Frames(InputFrames);
    }

    /// <summary>Each object active in the hierarchy that shows something, in scene order.</summary>
    static void Show()
    {
        foreach (GameObject go in Engine.SceneObjects.Where(g => g.activeInHierarchy))
        {
            if (go.GetComponent<TMP_Text>() is TMP_Text text)
                Console.WriteLine($"{go.name}: \"{text.text}\"");
            else if (go.GetComponent<Image>() is Image image)
                Console.WriteLine(FormattableString.Invariant(
                    $"{go.name}: image {image.sprite?.name ?? "none"}, alpha {image.color.a:F2}"));
            else if (go.GetComponent<SpriteRenderer>() is SpriteRenderer sprite)
                Console.WriteLine($"{go.name}: sprite {sprite.sprite?.name ?? "none"}, colour {sprite.color}, " +
                    $"at {(Vector2)go.transform.position}");
        }
    }
}
