// Stand-in for the Unity engine: 2D colliders and ray hits. A collider's shape is a polygon in its
// object's local space; a PolygonCollider2D on a sprite takes the sprite's rectangle.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal abstract Vector2[] LocalShape { get; }

        internal virtual void FitToSprite() { }

        internal List<Vector2> WorldShape()
        {
            var matrix = transform.localToWorldMatrix;
            return LocalShape.Select(p => (Vector2)matrix.MultiplyPoint3x4(p)).ToList();
        }

        internal bool Live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        internal static bool Inside(List<Vector2> poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) inside = !inside;
            }
            return inside;
        }

        /// <summary>Fills results with the live colliders whose shapes meet this one's; returns the count.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            var mine = WorldShape();
            int count = 0;
            // contactFilter is never read, so every live collider counts whatever its layer or
            // trigger setting, while Unity's filter can narrow the results.
            foreach (var other in EngineLoop.Objects.SelectMany(o => o.GetComponents()).OfType<Collider2D>())
            {
                if (count >= results.Length) break;
                if (other == this || !other.Live) continue;
                var theirs = other.WorldShape();
                if (theirs.Any(p => Inside(mine, p)) || mine.Any(p => Inside(theirs, p)) || EdgesCross(mine, theirs)) results[count++] = other;
            }
            return count;
        }

        static bool EdgesCross(List<Vector2> a, List<Vector2> b)
        {
            for (int i = 0; i < a.Count; i++)
                for (int j = 0; j < b.Count; j++)
                {
                    Vector2 p1 = a[i], q1 = a[(i + 1) % a.Count], p2 = b[j], q2 = b[(j + 1) % b.Count];
                    if (Side(p1, q1, p2) * Side(p1, q1, q2) < 0 && Side(p2, q2, p1) * Side(p2, q2, q1) < 0) return true;
                }
            return false;
        }

        static float Side(Vector2 a, Vector2 b, Vector2 c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }

        protected Vector2[] SpriteRectangle()
        {
            var renderer = GetComponent<SpriteRenderer>();
            if (renderer == null || renderer.sprite == null) return null;
            Vector2 min = renderer.sprite.LocalMin, max = renderer.sprite.LocalMax;
            return new[] { min, new Vector2(min.x, max.y), max, new Vector2(max.x, min.y) };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        internal override Vector2[] LocalShape
        {
            get
            {
                Vector2 h = size * 0.5f;
                return new[] { offset - h, offset + new Vector2(-h.x, h.y), offset + h, offset + new Vector2(h.x, -h.y) };
            }
        }

        /// <summary>Added to a sprite, the box takes the sprite's size, as in the engine.</summary>
        internal override void FitToSprite()
        {
            var rect = SpriteRectangle();
            if (rect == null) return;
            size = rect[2] - rect[0];
            offset = (rect[2] + rect[0]) * 0.5f;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override Vector2[] LocalShape { get { return points; } }

        internal override void FitToSprite() { points = SpriteRectangle() ?? points; }
    }

    public struct ContactFilter2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>The live colliders under the ray's (orthographic, along z) point.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance)
        {
            // distance and the ray's direction are ignored, and only the origin's x and y are
            // tested against each shape, whereas Unity limits hits to the given distance along the
            // ray.
            return EngineLoop.Objects.SelectMany(o => o.GetComponents()).OfType<Collider2D>()
                .Where(c => c.Live && Collider2D.Inside(c.WorldShape(), ray.origin))
                .Select(c => new RaycastHit2D { collider = c }).ToArray();
        }
    }
}
