// The build settings: scene 0 (main menu), 1 (game) and 2 (credits), built out of the project's
// classes as the engine would load them from scene files. Art and sound are blank placeholders
// with names; every serialised number keeps the default that the scripts give it.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A UI button: the host's click command calls onClick while the button is shown.</summary>
public class Button : MonoBehaviour
{
    /// <summary>
    /// MakeButton assigns a method bound to one manager instance; the host invokes it when its
    /// click command names this button's object.
    /// </summary>
    public Action onClick;
}

public static class Scenes
{
    /// <summary>
    /// Engine.Load calls this with the requested index after destroying the previous scene, then
    /// sends Awake to every object still in the scene list. Every index gets the camera, audio and
    /// canvas; an index other than 0, 1 or 2 gets nothing more.
    /// </summary>
    public static void Build(int index)
    {
        // At z = -10 the camera sits in front of the plane z = 0, where every other object here is
        // placed.
        GameObject eye = Make("Main Camera", null, new Vector3(0f, 0f, -10f));
        // Camera.main finds the camera by this tag, and the host's down and move commands convert
        // world points to screen points through it.
        eye.tag = "MainCamera";
        eye.AddComponent<Camera>().orthographicSize = 5f;
        AudioPlays audio = Audio();
        Transform canvas = Make("Canvas").transform;
        switch (index)
        {
            case 0:
                // The buttons hold delegates bound to this instance, so each button acts on the
                // ButtonManager built with it in the same scene.
                ButtonManager menu = With(Make("Button Manager").AddComponent<ButtonManager>(), ("audioPlay", audio));
                MakeButton("Play", canvas, menu.PlayButton);
                MakeButton("Credits", canvas, menu.CreditButton);
                MakeButton("Quit", canvas, menu.QuitButton);
                break;
            case 1:
                Game(audio, canvas);
                break;
            case 2:
                Text("Credits Text", canvas, "Credits");
                // A second ButtonManager for the credits scene; only its MainMenuButton is wired
                // to a button.
                ButtonManager credits = With(Make("Button Manager").AddComponent<ButtonManager>(), ("audioPlay", audio));
                MakeButton("MainMenu", canvas, credits.MainMenuButton);
                break;
        }
    }

    static void Game(AudioPlays audio, Transform canvas)
    {
        // The labels start with empty text; the managers reach them through the fields set below.
        TMP_Text people = Text("People", canvas), score = Text("Score", canvas), best = Text("High Score", canvas);
        TMP_Text road = Text("Road", canvas);
        GameObject lose = Make("Lose Screen", canvas);
        // Children of the lose screen, so they are active in the hierarchy only while it is.
        TMP_Text finalScore = Text("Final Score", lose.transform), finalBest = Text("Final High Score", lose.transform);
        // Each Person call builds a prefab and takes it out of the scene list before Build
        // returns, so Engine.Load never sends it Awake; only its clones are woken.
        GameManager manager = With(Make("Game Manager").AddComponent<GameManager>(),
            ("normalEnemyPrefab", Person(EnemyScript.EnemyType.Normal)), ("fastEnemyPrefab", Person(EnemyScript.EnemyType.Fast)),
            ("fatEnemyPrefab", Person(EnemyScript.EnemyType.Fat)), ("oldEnemyPrefab", Person(EnemyScript.EnemyType.Old)),
            ("audioPlay", audio), ("enemiesOnScreenText", people), ("loseScreen", lose), ("ScoreTxt", score),
            ("HighScoreTxt", best), ("FinalScoreTxt", finalScore), ("FinalHighScoreTxt", finalBest));
        // Under the lose screen: the host's click finds only buttons active in the hierarchy, so
        // these respond only while that screen is active.
        MakeButton("Retry", lose.transform, manager.RetryButton);
        MakeButton("MainMenu", lose.transform, manager.MainMenuButton);
        // RoadManager gets the same lose screen object that GameManager holds.
        With(Make("Road Manager").AddComponent<RoadManager>(), ("enemiesOnRoadText", road), ("loseScreen", lose));
        // The cage centres are 5 units apart vertically, more than the 3-unit side of the collider
        // that Cage gives each one.
        Cage("Cage 1", new Vector3(-6.5f, 2.5f, 0f), audio);
        Cage("Cage 2", new Vector3(-6.5f, -2.5f, 0f), audio);
    }

    /// <summary>A prefab, outside the scene: GameManager spawns clones of it.</summary>
    static GameObject Person(EnemyScript.EnemyType type)
    {
        // The enum name becomes the object name, e.g. Fast; Engine.Instantiate names each clone
        // Fast(Clone).
        GameObject person = Make(type.ToString());
        person.tag = "Enemy";
        // The placeholder sprite is named from the type, e.g. "Fast person", which the show
        // command prints.
        person.AddComponent<SpriteRenderer>().sprite = Named<Sprite>($"{type} person");
        person.AddComponent<BoxCollider2D>();
        // Dynamic, so the physics step moves the clones by their velocity.
        person.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        person.AddComponent<Animator>();
        With(person.AddComponent<EnemyScript>(), ("enemyType", type));
        // Engine.Prefab removes the object and its children from the scene list;
        // Engine.Instantiate later copies its components and sends Awake to each clone.
        return Engine.Prefab(person);
    }

    /// <summary>The count text is the cage's child, so breaking hides it; the QTE display and the
    /// dying people stand apart.</summary>
    static void Cage(string name, Vector3 position, AudioPlays audio)
    {
        GameObject cage = Make(name, null, position);
        // The same sprite object goes to the renderer and to CageScript's normalSprite field.
        Sprite normal = Named<Sprite>("cage");
        cage.AddComponent<SpriteRenderer>().sprite = normal;
        cage.AddComponent<BoxCollider2D>().size = new Vector2(3f, 3f);
        TMP_Text count = Text($"{name} Count", cage.transform);
        // Placed at the cage position but not parented to it.
        GameObject dying = Make($"{name} Dying People", null, position);
        dying.AddComponent<SpriteRenderer>().sprite = Named<Sprite>("dying people");
        // Inactive from the start, so the show command and the Find calls skip it until it is
        // activated.
        dying.SetActive(false);
        QTEDisplay display = Make($"{name} QTE", null, position).AddComponent<QTEDisplay>();
        // Both key images are children of the display object; each key field gets a placeholder
        // sprite named after its key.
        With(display, ("currentInputImage", Make($"{name} Key", display.transform).AddComponent<Image>()),
            ("nextInputImage", Make($"{name} Next Key", display.transform).AddComponent<Image>()),
            ("qImage", Named<Sprite>("Q")), ("wImage", Named<Sprite>("W")), ("eImage", Named<Sprite>("E")),
            ("rImage", Named<Sprite>("R")), ("key1Image", Named<Sprite>("1")), ("key2Image", Named<Sprite>("2")),
            ("dImage", Named<Sprite>("D")), ("fImage", Named<Sprite>("F")));
        // Fields are set straight after AddComponent, and Engine.Load sends Awake only after Build
        // returns, so every value set here is in place by then.
        With(cage.AddComponent<CageScript>(), ("normalSprite", normal), ("brokenSprite", Named<Sprite>("broken cage")),
            ("cageCountText", count), ("dyingPeople", dying), ("audioPlay", audio), ("qteDisplay", display));
    }

    /// <summary>One AudioSource for all clips; a placeholder clip per field, named after it.</summary>
    static AudioPlays Audio()
    {
        GameObject go = Make("Audio");
        go.AddComponent<AudioSource>();
        AudioPlays audio = go.AddComponent<AudioPlays>();
        // Each public field of type AudioClip gets a clip named after the field; peopleScream is
        // an array, fails this type test and is filled on the next line.
        foreach (FieldInfo field in typeof(AudioPlays).GetFields())
            if (field.FieldType == typeof(AudioClip)) field.SetValue(audio, Named<AudioClip>(field.Name));
        audio.peopleScream = new[] { Named<AudioClip>("peopleScream 1"), Named<AudioClip>("peopleScream 2") };
        return audio;
    }

    static GameObject Make(string name, Transform parent = null, Vector3 position = default)
    {
        // The constructor appends the object to the scene list, so creation order is the order in
        // which the host's show command prints objects.
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    static TMP_Text Text(string name, Transform parent, string text = "")
    {
        TMP_Text label = Make(name, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    static void MakeButton(string name, Transform parent, Action onClick)
    {
        GameObject go = Make(name, parent);
        // The label text equals the object name, which is also what the host's click command
        // matches.
        go.AddComponent<TMP_Text>().text = name;
        go.AddComponent<Button>().onClick = onClick;
    }

    static T Named<T>(string name) where T : UnityEngine.Object, new() => new T { name = name };

    /// <summary>Sets serialised fields, private ones included, as a scene file would.</summary>
    static T With<T>(T target, params (string field, object value)[] fields)
    {
        // typeof(T) is the static type of the target. A name with no matching field on that type
        // makes GetField return null, and SetValue then throws; a value that does not fit the
        // field's type also throws.
        foreach ((string field, object value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        return target;
    }
}
