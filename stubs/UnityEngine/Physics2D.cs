// Stand-in for Unity's 2D physics: bodies, box and circle colliders, swept movement with bounces,
// collision and trigger messages, circle casts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A moving body: with an enabled CircleCollider2D on its object it bounces off the colliders
    /// of objects that have no Rigidbody2D (bodies never hit bodies). No gravity.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool simulated = true;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 Center { get { return transform.TransformPoint(offset); } }

        internal bool Usable { get { return !destroyed && enabledFlag && go.activeInHierarchy; } }

        /// <summary>Sweeps a circle of radius r from p along the unit direction d for at most maxDist.
        /// A circle already touching gives t = 0 and the normal pushing it out.</summary>
        internal virtual bool Cast(Vector2 p, float r, Vector2 d, float maxDist, out float t, out Vector2 normal, out Vector2 point)
        {
            t = 0f;
            normal = point = Vector2.zero;
            return false;
        }

        internal bool Contains(Vector2 p) { return Cast(p, 0f, Vector2.zero, 0f, out _, out _, out _); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override bool Cast(Vector2 p, float r, Vector2 d, float maxDist, out float t, out Vector2 normal, out Vector2 point)
        {
            t = 0f;
            normal = point = Vector2.zero;
            Vector2 c = Center;
            Vector3 s = transform.lossyScale;
            // The box always stays aligned to the world axes. Rotation moves only the offset,
            // through TransformPoint, and never turns the box itself, unlike Unity, which rotates
            // a BoxCollider2D with its transform.
            var h = new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
            Vector2 q = p - c;
            var closest = new Vector2(Mathf.Clamp(q.x, -h.x, h.x), Mathf.Clamp(q.y, -h.y, h.y));
            Vector2 delta = q - closest;
            float dist = delta.magnitude;
            if (dist <= r)
            {
                if (dist > 1e-6f)
                {
                    normal = delta / dist;
                }
                else
                {
                    // Centre inside the box: out through the nearest side.
                    normal = h.x - Math.Abs(q.x) < h.y - Math.Abs(q.y)
                        ? new Vector2(q.x < 0 ? -1f : 1f, 0f)
                        : new Vector2(0f, q.y < 0 ? -1f : 1f);
                    closest = new Vector2(normal.x != 0 ? normal.x * h.x : q.x, normal.y != 0 ? normal.y * h.y : q.y);
                }
                point = c + closest;
                return true;
            }
            if (d == Vector2.zero) return false;

            // Ray against the box grown by r, then against the rounded corner if it enters there.
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            Vector2 enterNormal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float qa = axis == 0 ? q.x : q.y, da = axis == 0 ? d.x : d.y, ha = (axis == 0 ? h.x : h.y) + r;
                if (Math.Abs(da) < 1e-9f)
                {
                    if (Math.Abs(qa) > ha) return false;
                    continue;
                }
                float t1 = (-ha - qa) / da, t2 = (ha - qa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterNormal = axis == 0 ? new Vector2(da > 0 ? -1f : 1f, 0f) : new Vector2(0f, da > 0 ? -1f : 1f);
                }
                tExit = Math.Min(tExit, t2);
            }
            if (tEnter > tExit || tExit < 0f || tEnter > maxDist) return false;
            tEnter = Math.Max(tEnter, 0f);
            Vector2 m = q + d * tEnter;
            if (Math.Abs(m.x) > h.x && Math.Abs(m.y) > h.y)
            {
                var corner = new Vector2(m.x < 0 ? -h.x : h.x, m.y < 0 ? -h.y : h.y);
                if (!CastCircle(q - corner, r, d, maxDist, out t)) return false;
                normal = (q + d * t - corner).normalized;
                point = c + corner;
                return true;
            }
            t = tEnter;
            normal = enterNormal;
            point = c + m - normal * r;
            return true;
        }

        /// <summary>Ray from q (relative to a circle centre) along d against radius R; first entry.</summary>
        internal static bool CastCircle(Vector2 q, float radius, Vector2 d, float maxDist, out float t)
        {
            t = 0f;
            float b = Vector2.Dot(q, d), cc = q.sqrMagnitude - radius * radius;
            float disc = b * b - cc;
            if (disc < 0f || b > 0f) return false;
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            return t <= maxDist;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override bool Cast(Vector2 p, float r, Vector2 d, float maxDist, out float t, out Vector2 normal, out Vector2 point)
        {
            t = 0f;
            Vector2 c = Center;
            float big = WorldRadius + r;
            Vector2 q = p - c;
            if (q.magnitude <= big)
            {
                normal = q.magnitude > 1e-6f ? q.normalized : new Vector2(0f, 1f);
                point = c + normal * WorldRadius;
                return true;
            }
            normal = point = Vector2.zero;
            if (d == Vector2.zero || !BoxCollider2D.CastCircle(q, big, d, maxDist, out t)) return false;
            normal = (q + d * t).normalized;
            point = c + normal * WorldRadius;
            return true;
        }
    }

    /// <summary>What OnCollisionEnter2D receives: the other collider and its object.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly HashSet<(Collider2D, Collider2D)> inside = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>Unity's defaults: casts hit triggers and colliders they start in; all layers.</summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            RaycastHit2D[] hits = CircleCastAll(origin, radius, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// <summary>Every collider the circle meets along the way, nearest first.</summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in colliders.ToArray())
            {
                if (!c.Usable || (layerMask & (1 << c.go.layer)) == 0) continue;
                if (c.Cast(origin, radius, d, distance, out float t, out Vector2 n, out Vector2 p))
                {
                    hits.Add(new RaycastHit2D { collider = c, point = p, normal = n, distance = t, centroid = origin + d * t });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool IsObstacle(Collider2D c)
        {
            return c.Usable && c.go.GetComponent<Rigidbody2D>() == null;
        }

        /// <summary>One fixed step: moves the bodies, then sends the collision and trigger messages.</summary>
        internal static void Step(float dt)
        {
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            Collider2D[] obstacles = colliders.Where(IsObstacle).ToArray();
            var messages = new List<(GameObject target, string message, object arg)>();
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (!body.simulated || !body.go.activeInHierarchy) continue;
                var circle = body.go.GetComponent<CircleCollider2D>();
                if (circle == null || !circle.Usable)
                {
                    // A body without a usable CircleCollider2D just moves by its velocity and hits
                    // nothing, even when it has a BoxCollider2D. In Unity, any collider on the
                    // body takes part in collisions.
                    body.transform.position += (Vector3)(body.velocity * dt);
                    continue;
                }
                Move(body, circle, obstacles, dt, messages);
            }
            // A pair that no longer overlaps is simply dropped, so OnTriggerExit2D is never sent,
            // unlike Unity.
            inside.RemoveWhere(pair => !pair.Item1.Usable || !pair.Item2.Usable
                || !pair.Item2.Cast(pair.Item1.Center, ((CircleCollider2D)pair.Item1).WorldRadius, Vector2.zero, 0f, out _, out _, out _));
            foreach (var (target, message, arg) in messages)
            {
                if (!target.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToArray()) mb.Send(message, arg);
            }
        }

        const float Skin = 1e-4f;

        static void Move(Rigidbody2D body, CircleCollider2D circle, Collider2D[] obstacles, float dt, List<(GameObject, string, object)> messages)
        {
            Vector2 start = circle.Center, pos = start, vel = body.velocity;
            float r = circle.WorldRadius;
            float remaining = vel.magnitude * dt;
            var reported = new HashSet<Collider2D>();

            void Hit(Collider2D other)
            {
                if (!reported.Add(other)) return;
                // OnCollisionEnter2D is sent again in every step where a hit occurs, and there is
                // no OnCollisionStay2D or OnCollisionExit2D. Unity sends Enter once per contact,
                // then Stay and Exit.
                messages.Add((body.go, "OnCollisionEnter2D", new Collision2D { collider = other }));
                messages.Add((other.go, "OnCollisionEnter2D", new Collision2D { collider = circle }));
            }

            void Enter(Collider2D trigger)
            {
                if (!inside.Add((circle, trigger))) return;
                messages.Add((body.go, "OnTriggerEnter2D", trigger));
                messages.Add((trigger.go, "OnTriggerEnter2D", circle));
            }

            for (int iteration = 0; iteration < 16 && remaining > 1e-6f; iteration++)
            {
                Vector2 d = vel.normalized;
                if (d == Vector2.zero) break;
                Collider2D first = null;
                float firstT = remaining;
                Vector2 firstNormal = Vector2.zero, firstPoint = Vector2.zero;
                foreach (Collider2D o in obstacles)
                {
                    if (o.isTrigger || !o.Cast(pos, r, d, remaining, out float t, out Vector2 n, out Vector2 p)) continue;
                    if (Vector2.Dot(d, n) >= 0f) continue;  // touching but already moving away
                    if (t < firstT || first == null)
                    {
                        first = o;
                        firstT = t;
                        firstNormal = n;
                        firstPoint = p;
                    }
                }
                foreach (Collider2D o in obstacles)
                {
                    if (o.isTrigger && o.Cast(pos, r, d, firstT, out _, out _, out _)) Enter(o);
                }
                if (first == null)
                {
                    pos += d * remaining;
                    break;
                }
                pos += d * firstT;
                // Pushed out to just touching, then the velocity is mirrored on the surface normal.
                float gap = Vector2.Dot(pos - firstPoint, firstNormal);
                if (gap < r + Skin) pos += firstNormal * (r + Skin - gap);
                // Every hit reflects the whole velocity, as if bounciness were 1. In Unity the
                // default physics material has bounciness 0, so such a body would not bounce.
                vel -= 2f * Vector2.Dot(vel, firstNormal) * firstNormal;
                remaining -= firstT;
                Hit(first);
            }
            body.velocity = vel;
            body.transform.position += (Vector3)(pos - start);
        }

        internal static void Reset()
        {
            colliders.Clear();
            bodies.Clear();
            inside.Clear();
        }

        /// <summary>The collider the mouse is over: nearest the camera (lowest z), then the oldest.</summary>
        internal static Collider2D UnderPoint(Vector2 world)
        {
            Collider2D best = null;
            foreach (Collider2D c in colliders)
            {
                if (!c.Usable || c.go.layer == 2 || !c.Contains(world)) continue;
                if (best == null || c.transform.position.z < best.transform.position.z) best = c;
            }
            return best;
        }
    }
}
