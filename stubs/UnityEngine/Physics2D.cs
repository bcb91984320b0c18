// Stand-in for the Unity engine: 2D colliders and plain ray tests (no simulation): a collider that is off, or on an inactive object, overlaps no point; a ray hits the enabled colliders whose bounds hold its point.
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>The collider's area in world space; the plain collider has none (a point at its transform).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled) return false;
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
        public bool IsTouching(Collider2D collider)
        {
            Bounds a = bounds, b = collider.bounds;
            return enabled && collider.enabled && a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 offset { get; set; }
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }
    }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 velocity { get; set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static Collider2D[] HitsAt(Vector2 point) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray();

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity)
        {
            // Only colliders that hold the ray's origin are hit in this stub, and the direction
            // and distance are ignored; Unity instead tests along the ray up to the distance.
            var c = HitsAt(ray.origin).FirstOrDefault();
            return c == null ? default : new RaycastHit2D { collider = c, point = ray.origin };
        }
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results) => Fill(HitsAt(ray.origin), ray.origin, results);
        /// <summary>
        /// The direction is ignored here, so only colliders at the origin are hit; Unity casts from
        /// the origin along the direction.
        /// </summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) => Fill(HitsAt(origin), origin, results);

        static int Fill(Collider2D[] hits, Vector2 point, RaycastHit2D[] results)
        {
            int n = System.Math.Min(hits.Length, results.Length);
            for (int i = 0; i < n; i++) results[i] = new RaycastHit2D { collider = hits[i], point = point };
            return n;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);
    }
}
