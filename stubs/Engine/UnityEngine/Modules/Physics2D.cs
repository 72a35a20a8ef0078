// Stands in for Unity's 2D physics, only as far as the tap judging needs: polygon/box/circle overlap,
// OnCollisionEnter2D between overlapping colliders (one with a Rigidbody2D), and point raycasts. Nothing moves.
using System;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public RigidbodyConstraints2D constraints { get; set; }
    }

    public class Collider2D : Behaviour
    {
        // The outline in world space (a closed polygon); empty when the collider has no area.
        internal virtual Vector2[] WorldShape() => new Vector2[0];
        internal Vector2[] ToWorld(Vector2[] local)
        {
            var w = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) w[i] = transform.TransformPoint(local[i]);
            return w;
        }
        public bool OverlapPoint(Vector2 p) => Physics2D.Inside(WorldShape(), p);
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] pts = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public Vector2[] points { get => (Vector2[])pts.Clone(); set => pts = (Vector2[])value.Clone(); }
        internal override Vector2[] WorldShape() => ToWorld(pts);
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }       // the other object's collider
        public Collider2D otherCollider { get; internal set; }  // this object's collider
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static readonly HashSet<(int, int)> touching = new HashSet<(int, int)>();

        // A ray is a point probe here (the app casts along the view axis, so the direction is zero in 2D).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && c.OverlapPoint(origin)) return new RaycastHit2D { collider = c, point = origin };
            return default;
        }

        // Called once a frame by EngineRuntime: sends OnCollisionEnter2D to both objects of each pair that began to overlap.
        internal static void Step()
        {
            var cols = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>()) if (c.enabled) cols.Add(c);
            var now = new HashSet<(int, int)>();
            var enters = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (a.gameObject == b.gameObject || (!HasBody(a) && !HasBody(b))) continue;
                    if (!Overlap(a.WorldShape(), b.WorldShape())) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    now.Add(key);
                    if (!touching.Contains(key)) enters.Add((a, b));
                }
            touching.Clear();
            touching.UnionWith(now);
            // Only enter messages are ever raised. Unity also sends OnCollisionStay2D while a pair
            // keeps overlapping and OnCollisionExit2D when it separates, and this stub sends
            // neither.
            foreach (var (a, b) in enters)
            {
                Send(a, b);
                Send(b, a);
            }
        }

        static bool HasBody(Collider2D c) => c.gameObject.GetComponents<Rigidbody2D>().Length > 0;

        static void Send(Collider2D self, Collider2D other)
        {
            if (self == null || other == null) return;
            var col = new Collision2D { collider = other, otherCollider = self };
            foreach (var mb in self.gameObject.GetComponents<MonoBehaviour>())
            {
                var m = mb.GetType().GetMethod("OnCollisionEnter2D", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Collision2D) }, null);
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { col }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            }
        }

        // ---- geometry ----
        internal static bool Inside(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            return inside;
        }

        static bool Overlap(Vector2[] a, Vector2[] b)
        {
            if (a.Length < 3 || b.Length < 3) return false;
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < b.Length; j++)
                    if (Cross(a[i], a[(i + 1) % a.Length], b[j], b[(j + 1) % b.Length])) return true;
            return Inside(b, a[0]) || Inside(a, b[0]);
        }

        static float Orient(Vector2 p, Vector2 q, Vector2 r) => (q.x - p.x) * (r.y - p.y) - (q.y - p.y) * (r.x - p.x);
        static bool Cross(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            float d1 = Orient(q1, q2, p1), d2 = Orient(q1, q2, p2), d3 = Orient(p1, p2, q1), d4 = Orient(p1, p2, q2);
            // The strict sign tests mean edges that only touch, or run along each other, do not
            // count as crossing, so shapes that merely touch may go unreported. Unity's 2D
            // physics, with its contact offset, reports contact for them.
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }
    }
}
