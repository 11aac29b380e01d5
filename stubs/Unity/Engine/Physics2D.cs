// Stand-in for UnityEngine 2D physics (Collider2D, BoxCollider2D, Rigidbody2D, Physics2D queries on axis-aligned boxes): not the real Unity engine.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new() { mask = v };
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public bool IsFilteringTrigger(Collider2D c) => !useTriggers && c.isTrigger;
        public bool IsFilteringLayerMask(GameObject o) => useLayerMask && (layerMask.value & (1 << o.layer)) == 0;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA { get; set; }
        public Vector2 pointB { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public bool isValid { get; set; }
        public bool isOverlapped => distance < 0f;
    }

    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    /// <summary>
    /// Holds only the interpolation setting and is never simulated, unlike Unity's Rigidbody2D.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        public RigidbodyInterpolation2D interpolation { get; set; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public abstract Bounds bounds { get; }
        public ColliderDistance2D Distance(Collider2D collider) => Physics2D.Distance(this, collider);
        internal bool Live => enabled && gameObject && gameObject.activeInHierarchy && !destroyed;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        /// <summary>
        /// The result is the axis-aligned box around the rotated rectangle, and every query below
        /// tests only these bounds, so a rotated collider acts as its enclosing box rather than its
        /// exact shape as in Unity.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                var t = transform; Vector2 h = size * 0.5f, o = offset;
                Vector3 a = t.TransformPoint(o - h), b = t.TransformPoint(o + h), c = t.TransformPoint(new Vector2(o.x - h.x, o.y + h.y)), d = t.TransformPoint(new Vector2(o.x + h.x, o.y - h.y));
                var mn = Vector3.Min(Vector3.Min(a, b), Vector3.Min(c, d)); var mx = Vector3.Max(Vector3.Max(a, b), Vector3.Max(c, d));
                mn.z = mx.z = t.position.z; var r = new Bounds(); r.SetMinMax(mn, mx); return r;
            }
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Empty because every query reads collider bounds from the transforms at call time, while
        /// Unity uses this call to push pending transform changes into the physics world.
        /// </summary>
        public static void SyncTransforms() { }

        static IEnumerable<Collider2D> Candidates(ContactFilter2D f)
        {
            foreach (var o in Object.live.ToArray())
                if (o is Collider2D c && c.Live && !f.IsFilteringTrigger(c) && !f.IsFilteringLayerMask(c.gameObject)) yield return c;
        }

        static bool Overlaps(Vector2 mn, Vector2 mx, Bounds b) => mn.x <= b.max.x && mx.x >= b.min.x && mn.y <= b.max.y && mx.y >= b.min.y;

        /// <summary>
        /// The angle argument is ignored, so the query box is always axis-aligned, whereas Unity
        /// rotates it by that many degrees.
        /// </summary>
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
        {
            int n = 0; Vector2 h = Abs(size) * 0.5f;
            foreach (var c in Candidates(contactFilter)) if (Overlaps(point - h, point + h, c.bounds)) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }

        static Vector2 Abs(Vector2 v) => new(Math.Abs(v.x), Math.Abs(v.y));

        // Swept box against one box: Minkowski-expanded target, slab test along the ray.
        static bool Sweep(Vector2 c, Vector2 h, Vector2 dir, float dist, Collider2D col, out RaycastHit2D hit)
        {
            hit = default; var b = col.bounds; Vector2 mn = (Vector2)b.min - h, mx = (Vector2)b.max + h;
            if (c.x >= mn.x && c.x <= mx.x && c.y >= mn.y && c.y <= mx.y)
            {
                float l = c.x - mn.x, r = mx.x - c.x, d = c.y - mn.y, u = mx.y - c.y, m = Math.Min(Math.Min(l, r), Math.Min(d, u));
                var n = m == u ? Vector2.up : m == d ? Vector2.down : m == l ? Vector2.left : Vector2.right;
                hit = new RaycastHit2D { collider = col, distance = 0, normal = n, point = Clamp(c, b) };
                return true;
            }
            float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity; Vector2 normal = default;
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f) { if (c[i] <= mn[i] || c[i] >= mx[i]) return false; continue; }
                float t1 = (mn[i] - c[i]) / dir[i], t2 = (mx[i] - c[i]) / dir[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tIn) { tIn = t1; normal = default; normal[i] = -Math.Sign(dir[i]); }
                tOut = Math.Min(tOut, t2);
            }
            if (tIn > tOut || tIn < 0 || tIn > dist) return false;
            var at = c + dir * tIn;
            hit = new RaycastHit2D { collider = col, distance = tIn, normal = normal, point = Clamp(at - Vector2.Scale(normal, h), b) };
            return true;
        }
        static Vector2 Clamp(Vector2 p, Bounds b) => new(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y));

        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 size, Vector2 direction, float distance, ContactFilter2D filter)
        {
            var list = new List<RaycastHit2D>(); Vector2 h = Abs(size) * 0.5f, dir = direction.normalized;
            if (float.IsInfinity(distance) || distance > 1e6f) distance = 1e6f;
            foreach (var c in Candidates(filter)) if (Sweep(origin, h, dir, Math.Max(0, distance), c, out var hit)) list.Add(hit);
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            return list;
        }
        /// <summary>
        /// The angle argument is ignored here too, unlike Unity, which rotates the cast box.
        /// </summary>
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            var l = Cast(origin, size, direction, distance, contactFilter); int n = Math.Min(l.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = l[i]; return n;
        }

        public static ColliderDistance2D Distance(Collider2D colliderA, Collider2D colliderB)
        {
            if (!colliderA || !colliderB || !colliderA.Live || !colliderB.Live || colliderA == colliderB) return default;
            Bounds a = colliderA.bounds, b = colliderB.bounds; Vector2 pa = default, pb = default, n = default; float dist;
            float[] gap = new float[2], push = new float[2]; int[] sign = new int[2];
            for (int i = 0; i < 2; i++)
            {
                gap[i] = Math.Max(b.min[i] - a.max[i], a.min[i] - b.max[i]);
                sign[i] = a.center[i] <= b.center[i] ? 1 : -1;
                float right = a.max[i] - b.min[i], left = b.max[i] - a.min[i]; // push A back (-) or forward (+)
                if (right <= left) { push[i] = right; sign[i] = gap[i] < 0 ? 1 : sign[i]; } else { push[i] = left; sign[i] = gap[i] < 0 ? -1 : sign[i]; }
                float lo = Math.Max(a.min[i], b.min[i]), hi = Math.Min(a.max[i], b.max[i]);
                pa[i] = pb[i] = (lo + hi) * 0.5f;
            }
            if (gap[0] < 0 && gap[1] < 0)
            {
                int i = push[0] <= push[1] ? 0 : 1; dist = -push[i]; n[i] = sign[i];
                pa[i] = sign[i] > 0 ? a.max[i] : a.min[i]; pb[i] = sign[i] > 0 ? b.min[i] : b.max[i];
            }
            else
            {
                for (int i = 0; i < 2; i++) if (gap[i] >= 0) { n[i] = sign[i] * gap[i]; pa[i] = sign[i] > 0 ? a.max[i] : a.min[i]; pb[i] = sign[i] > 0 ? b.min[i] : b.max[i]; }
                dist = n.magnitude;
                if (dist > 0) n /= dist; else { int i = gap[0] >= gap[1] ? 0 : 1; n = default; n[i] = sign[i]; }
            }
            return new ColliderDistance2D { isValid = true, distance = dist, normal = n, pointA = pa, pointB = pb };
        }
    }
}
