// Plain stand-in for the Unity engine's 2D physics: box colliders, bodies that move by their
// velocity, and point queries. Engine.PhysicsStep sends the contact messages.
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Static }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        /// <summary>Centred on the object, scaled by its scale.</summary>
        public override Bounds bounds => new Bounds
        {
            center = transform.position,
            size = new Vector3(size.x * Mathf.Abs(transform.localScale.x), size.y * Mathf.Abs(transform.localScale.y), 0f)
        };
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 linearVelocity;
        public float angularVelocity;
        public float gravityScale = 1f;

        /// <summary>The object's x and y; setting it moves the object.</summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }

    public class Collision2D
    {
        /// <summary>The other object's collider.</summary>
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>The most recently created collider that holds the point, or null.</summary>
        public static Collider2D OverlapPoint(Vector2 point) =>
            Engine.Live<Collider2D>().Where(c => c.bounds.Contains(point)).OrderByDescending(c => c.id).FirstOrDefault();
    }
}
