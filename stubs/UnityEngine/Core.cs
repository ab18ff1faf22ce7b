// Plain stand-in for the Unity engine: objects, components and the inspector attributes, written
// from what the scripts in src/ call. Engine.cs runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    /// <summary>
    /// There is no == overload here, so a destroyed object still compares unequal to null, unlike
    /// Unity.
    /// </summary>
    public class Object
    {
        static int lastId;
        internal int id = NewId();

        internal static int NewId() => ++lastId;

        public string name { get; set; }

        public int GetInstanceID() => id;

        /// <summary>
        /// The rotation is ignored in this stub; Unity applies it to the clone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Engine.Instantiate(original, position);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();

        public static T FindFirstObjectByType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        /// <summary>Creates the object in the loaded scene (Engine.Prefab takes it out again).</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy =>
            !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Deactivating sends OnDisable to the enabled behaviours that stop being active.</summary>
        public void SetActive(bool value)
        {
            // Activating sends nothing in this stub, while Unity sends OnEnable to the behaviours
            // that become active.
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was && !activeInHierarchy) Engine.DisableTree(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips them.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public bool CompareTag(string value) => tag == value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string value) => gameObject.CompareTag(value);

        internal Component CloneFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.id = NewId();
            return copy;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                bool was = isEnabled && gameObject.activeInHierarchy;
                // Enabling sends no OnEnable here, unlike Unity.
                isEnabled = value;
                if (was && !value) Engine.Send(this, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the routine at once up to its first wait; the engine resumes it after Update.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
    }

    /// <summary>Position and scale are world values; the parent only orders the hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>True for the transform itself too.</summary>
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == other) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
