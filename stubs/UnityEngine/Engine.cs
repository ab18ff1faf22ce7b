// Plain stand-in for the Unity engine: the loaded scene, the frame loop with fixed steps and 2D
// contacts, messages found by name, and coroutines. The host (example/) builds each scene and
// drives the frames and the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        static Action<int> buildScene;
        static int? pendingScene;
        static float fixedClock;

        /// <summary>Set by Application.Quit: the host loop ends.</summary>
        public static bool QuitRequested { get; internal set; }

        public static IReadOnlyList<GameObject> SceneObjects => objects;

        /// <summary>Starts a run: unloads what is loaded and builds scene 0 through buildScene.</summary>
        public static void Start(Action<int> sceneBuilder)
        {
            buildScene = sceneBuilder;
            QuitRequested = false;
            Time.timeScale = 1f;
            fixedClock = 0f;
            Input.Release();
            Load(0);
        }

        /// <summary>Takes a scene object and its children out of the scene: never updated, never found.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (GameObject g in Tree(go)) objects.Remove(g);
            return go;
        }

        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            foreach (Routine r in routines) r.wait -= r.realtime ? Time.unscaledDeltaTime : Time.deltaTime;

            foreach (MonoBehaviour b in Live<MonoBehaviour>().ToList())
                if (!b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            for (fixedClock += Time.deltaTime; fixedClock >= Time.fixedDeltaTime; fixedClock -= Time.fixedDeltaTime)
            {
                Broadcast("FixedUpdate");
                PhysicsStep();
            }
            Broadcast("Update");
            foreach (Routine r in routines.ToList())
                if (r.wait <= 0f) Resume(r);

            Input.EndFrame();
            List<GameObject> ending = doomed.ToList();
            doomed.Clear();
            Kill(ending);
            if (pendingScene is int index) Load(index);
        }

        internal static void RequestLoad(int index) => pendingScene = index;

        static void Load(int index)
        {
            pendingScene = null;
            Kill(objects.ToList());
            doomed.Clear();
            routines.Clear();
            contacts.Clear();
            buildScene(index);
            foreach (GameObject go in objects.ToList()) Awake(go);
        }

        internal static IEnumerable<T> Live<T>() where T : class
        {
            foreach (GameObject go in objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T found && (!(c is Behaviour b) || b.enabled)) yield return found;
        }

        internal static GameObject Instantiate(GameObject original, Vector3 position)
        {
            GameObject clone = Clone(original, null);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            foreach (GameObject g in Tree(clone)) Awake(g);
            return clone;
        }

        static GameObject Clone(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
            copy.transform.position = source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.SetParent(parent);
            foreach (Component c in source.components)
                if (!(c is Transform)) copy.components.Add(c.CloneFor(copy));
            foreach (Transform child in source.transform) Clone(child.gameObject, copy.transform);
            return copy;
        }

        internal static void Destroy(Object obj)
        {
            // A component passed here is ignored, while Unity removes that component from its
            // object.
            if (obj is GameObject go) doomed.Add(go);
        }

        static IEnumerable<GameObject> Tree(GameObject go) =>
            new[] { go }.Concat(go.transform.children.SelectMany(child => Tree(child.gameObject)));

        static void Awake(GameObject go)
        {
            // Inactive objects are woken too, unlike Unity, which delays Awake until the object
            // first becomes active.
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
        }

        internal static void DisableTree(GameObject go)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (b.enabled) Send(b, "OnDisable");
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) DisableTree(child.gameObject);
        }

        static void Kill(List<GameObject> roots)
        {
            List<GameObject> all = roots.SelectMany(Tree).Where(g => !g.destroyed).Distinct().ToList();
            HashSet<GameObject> active = all.Where(g => g.activeInHierarchy).ToHashSet();
            all.ForEach(g => g.destroyed = true);
            foreach (GameObject g in all)
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>())
                {
                    if (active.Contains(g) && b.enabled) Send(b, "OnDisable");
                    if (b.awoken) Send(b, "OnDestroy");
                }
            foreach (GameObject g in all)
            {
                objects.Remove(g);
                g.transform.SetParent(null);
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>().ToList())
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, message);
        }

        /// <summary>Calls the message method of that name, private ones included, if the type has one.
        /// An exception is logged and the frame goes on.</summary>
        internal static void Send(Component target, string message, object argument = null)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
                methods[(type, message)] = method =
                    type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        /// <summary>Moves dynamic bodies by their velocity, then sends the trigger and collision
        /// messages of every pair of colliders that began, go on or stopped overlapping.</summary>
        static void PhysicsStep()
        {
            // Only velocity moves a body here: there is no gravity and no push-apart on contact,
            // unlike Unity's Rigidbody2D.
            foreach (Rigidbody2D body in Live<Rigidbody2D>().ToList())
                if (body.bodyType == RigidbodyType2D.Dynamic) body.position += body.linearVelocity * Time.fixedDeltaTime;

            List<Collider2D> colliders = Live<Collider2D>().ToList();
            Dictionary<(Collider2D, Collider2D), bool> before = contacts;
            contacts = new Dictionary<(Collider2D, Collider2D), bool>();
            // Every pair is tested, even when neither collider has a Rigidbody2D; in Unity such
            // pairs produce no contact messages.
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (a.gameObject != b.gameObject && Overlap(a.bounds, b.bounds))
                        contacts[(a, b)] = a.isTrigger || b.isTrigger;
                }

            foreach (KeyValuePair<(Collider2D, Collider2D), bool> pair in contacts)
            {
                bool touched = before.TryGetValue(pair.Key, out bool wasTrigger);
                if (touched && wasTrigger == pair.Value)
                {
                    if (pair.Value) Tell(pair.Key, "OnTriggerStay2D");
                    continue;
                }
                if (touched && wasTrigger) Tell(pair.Key, "OnTriggerExit2D");
                Tell(pair.Key, pair.Value ? "OnTriggerEnter2D" : "OnCollisionEnter2D");
            }
            // OnCollisionStay2D and OnCollisionExit2D are never sent in this stub, though Unity
            // sends both.
            foreach (KeyValuePair<(Collider2D, Collider2D), bool> pair in before)
                if (pair.Value && !contacts.ContainsKey(pair.Key)) Tell(pair.Key, "OnTriggerExit2D");
        }

        static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        static void Tell((Collider2D, Collider2D) pair, string message)
        {
            Tell(pair.Item1.gameObject, message, pair.Item2);
            Tell(pair.Item2.gameObject, message, pair.Item1);
        }

        static void Tell(GameObject go, string message, Collider2D other)
        {
            if (go.destroyed) return;
            object argument = message == "OnCollisionEnter2D" ? new Collision2D { collider = other } : other;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) Send(b, message, argument);
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator steps) =>
            Resume(new Routine { owner = owner, steps = steps });

        static void Resume(Routine r)
        {
            routines.Remove(r);
            if (!r.owner.gameObject.activeInHierarchy || !r.steps.MoveNext()) return;
            // Any yielded value other than these two waits resumes after the next Update. Unity
            // instead honours other yield instructions, such as waiting for a fixed step or
            // running a yielded routine to its end.
            r.wait = r.steps.Current is WaitForSeconds scaled ? scaled.seconds
                : r.steps.Current is WaitForSecondsRealtime real ? real.seconds : 0f;
            r.realtime = r.steps.Current is WaitForSecondsRealtime;
            routines.Add(r);
        }

        sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float wait;
            public bool realtime;
        }
    }
}
