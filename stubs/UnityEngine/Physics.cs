// Stand-in for the Unity engine (not the real engine): gravity value, box Collider2D and Collision2D (the overlap step is in Engine).
namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
    }

    // A box: size and offset scaled by the transform's world scale.
    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;
        public bool isTrigger;

        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var c = transform.position + Vector3.Scale(offset, s);
                return new Bounds(c, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
            }
        }

        internal bool Contains(Vector3 p)
        {
            var b = bounds;
            return Mathf.Abs(p.x - b.center.x) <= b.extents.x && Mathf.Abs(p.y - b.center.y) <= b.extents.y;
        }

        internal bool Overlaps(Collider2D other)
        {
            Bounds a = bounds, b = other.bounds;
            return Mathf.Abs(a.center.x - b.center.x) < a.extents.x + b.extents.x && Mathf.Abs(a.center.y - b.center.y) < a.extents.y + b.extents.y;
        }
    }

    public class Collision2D
    {
    }
}
