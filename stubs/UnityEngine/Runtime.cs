// Plain stand-in for the Unity engine: time, input, camera, rendering, sound, saved preferences,
// scene loading, the log, and the TextMeshPro text and UI image the scripts use. Nothing is drawn:
// the host prints what the screen shows, and a played sound prints its clip's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { Space, Q, W, E, R, Alpha1, Alpha2, D, F }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime => 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>Fed by the host before each frame: a key or button is down in the first frame it is
    /// held and up in the first frame after it is let go.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();
        static bool mouseHeld, mouseHeldBefore;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseHeld && !mouseHeldBefore;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !mouseHeld && mouseHeldBefore;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        /// <summary>Button 0 held or not, at a point in screen pixels.</summary>
        public static void SetMouse(bool down, Vector3 screenPosition)
        {
            mouseHeld = down;
            mousePosition = screenPosition;
        }

        internal static void EndFrame()
        {
            heldBefore.Clear();
            heldBefore.UnionWith(held);
            mouseHeldBefore = mouseHeld;
        }

        internal static void Release()
        {
            held.Clear();
            mouseHeld = false;
            EndFrame();
        }
    }

    /// <summary>An orthographic camera on a fixed screen of 1920 x 1080 pixels.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public int pixelWidth => 1920;
        public int pixelHeight => 1080;
        public float aspect => (float)pixelWidth / pixelHeight;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        float PixelsPerUnit => pixelHeight / (2f * orthographicSize);

        /// <summary>z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 eye = transform.position;
            return new Vector3((point.x - eye.x) * PixelsPerUnit + pixelWidth / 2f,
                (point.y - eye.y) * PixelsPerUnit + pixelHeight / 2f, point.z - eye.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            Vector3 eye = transform.position;
            return new Vector3((point.x - pixelWidth / 2f) / PixelsPerUnit + eye.x,
                (point.y - pixelHeight / 2f) / PixelsPerUnit + eye.y, point.z + eye.z);
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string parameter, bool value) => bools[parameter] = value;
    }

    public class AudioClip : Object { }

    /// <summary>Stands in for the sound device: playing prints the clip's name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play()
        {
            if (clip != null) Console.WriteLine($"audio: {clip.name}");
        }
    }

    /// <summary>Editor drawing: nothing to draw here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Scaled time.</summary>
    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    /// <summary>Whole numbers kept in a small file (key=value lines): the path in PLAYERPREFS_FILE, else
    /// .playerprefs in the user's home. A value set is written by Save.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> unsaved = new Dictionary<string, int>();

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".playerprefs");

        static Dictionary<string, int> Saved() => !File.Exists(FilePath) ? new Dictionary<string, int>()
            : File.ReadAllLines(FilePath).Select(line => line.Split('=', 2)).Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0], kv => int.Parse(kv[1]));

        public static int GetInt(string key, int defaultValue = 0) =>
            unsaved.TryGetValue(key, out int value) || Saved().TryGetValue(key, out value) ? value : defaultValue;

        public static void SetInt(string key, int value) => unsaved[key] = value;

        public static void Save()
        {
            Dictionary<string, int> all = Saved();
            foreach (KeyValuePair<string, int> kv in unsaved) all[kv.Key] = kv.Value;
            File.WriteAllLines(FilePath, all.Select(kv => $"{kv.Key}={kv.Value}"));
            unsaved.Clear();
        }
    }

    public static class Application
    {
        /// <summary>Tells the host loop to end.</summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene's objects are destroyed and the host builds the
        /// scene of that build index.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }
}
