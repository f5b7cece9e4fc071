// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// 2D physics on axis-aligned boxes: dynamic bodies fall and move by their velocity, are pushed
// out of solid colliders along the shallow axis, and get collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    internal interface Physics2DComponent { }

    public sealed class Rigidbody2D : Component, Physics2DComponent
    {
        internal Vector2 force;
        internal Vector2? moveTarget;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool simulated { get; set; } = true;
        public Vector2 linearVelocity { get; set; }
        /// <summary>
        /// Stored only: nothing here turns a body, so angularVelocity and freezeRotation have no
        /// effect, while Unity rotates dynamic bodies by their angular velocity.
        /// </summary>
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        /// <summary>
        /// Always the body's position here. In Unity it is the center of mass, which the attached
        /// colliders can move away from the transform's position.
        /// </summary>
        public Vector2 worldCenterOfMass => position;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 target) => moveTarget = target;

        public void AddForce(Vector2 amount, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) linearVelocity += amount / Mathf.Max(0.0001f, mass);
            else force += amount;
        }

        internal bool Active => simulated && gameObject.activeInHierarchy;
    }

    public abstract class Collider2D : Behaviour, Physics2DComponent
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);
        public abstract Bounds bounds { get; }
        internal bool Active => enabled && gameObject.activeInHierarchy && (attachedRigidbody == null || attachedRigidbody.simulated);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                // Rotation is ignored: the box stays axis-aligned at its scaled size. Unity turns
                // the box with its transform and grows the bounds to fit the rotated box.
                Vector3 scale = transform.lossyScale;
                Vector3 center = transform.TransformPoint(offset);
                return new Bounds(new Vector3(center.x, center.y, transform.position.z),
                    new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
            }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public sealed class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct ColliderDistance2D
    {
        public float distance { get; internal set; }
        public bool isOverlapped => distance < 0f;
    }

    public static class Physics2D
    {
        // Boxes closer than this count as touching, so a body resting on a surface keeps its contact.
        private const float ContactSkin = 0.01f;
        private static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly List<Collider2D> colliders = new List<Collider2D>();
        private static readonly Dictionary<(Collider2D, Collider2D), Vector2> touching = new Dictionary<(Collider2D, Collider2D), Vector2>();
        private static readonly HashSet<(Collider2D, Collider2D)> overlapping = new HashSet<(Collider2D, Collider2D)>();
        // Pairs that Resolve separated in this step, with the normal for the first: they touched.
        private static readonly Dictionary<(Collider2D, Collider2D), Vector2> met = new Dictionary<(Collider2D, Collider2D), Vector2>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        internal static void Reset()
        {
            bodies.Clear(); colliders.Clear(); touching.Clear(); overlapping.Clear(); met.Clear();
        }

        internal static void Register(Physics2DComponent c)
        {
            if (c is Rigidbody2D rb) bodies.Add(rb);
            if (c is Collider2D col) colliders.Add(col);
        }

        internal static void Unregister(Physics2DComponent c)
        {
            if (c is Rigidbody2D rb) bodies.Remove(rb);
            if (c is Collider2D col) colliders.Remove(col);
        }

        /// <summary>
        /// Empty, because bodies here read and write their transform directly, while Unity copies
        /// pending transform changes into its physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        internal static void Step(float dt)
        {
            met.Clear();
            foreach (Rigidbody2D rb in bodies.ToList())
            {
                if (rb.destroyed || !rb.Active) { rb.moveTarget = null; continue; }
                if (rb.bodyType == RigidbodyType2D.Static) { rb.linearVelocity = Vector2.zero; continue; }
                if (rb.moveTarget.HasValue)
                {
                    Vector2 target = rb.moveTarget.Value;
                    if (rb.bodyType == RigidbodyType2D.Kinematic) rb.linearVelocity = (target - rb.position) / dt;
                    rb.position = target;
                    rb.moveTarget = null;
                    if (rb.bodyType == RigidbodyType2D.Kinematic) continue;
                }
                else if (rb.bodyType == RigidbodyType2D.Kinematic)
                {
                    rb.position += rb.linearVelocity * dt;
                    continue;
                }
                Vector2 v = rb.linearVelocity + (gravity * rb.gravityScale + rb.force / Mathf.Max(0.0001f, rb.mass)) * dt;
                rb.force = Vector2.zero;
                v *= 1f / (1f + rb.linearDamping * dt);
                rb.linearVelocity = v;
                rb.position += v * dt;
                Resolve(rb);
            }
            SendMessages();
        }

        private static IEnumerable<Collider2D> ActiveColliders() => colliders.Where(c => !c.destroyed && c.Active).ToList();

        private static bool IsDynamic(Collider2D c)
        {
            Rigidbody2D rb = c.attachedRigidbody;
            return rb != null && rb.bodyType == RigidbodyType2D.Dynamic;
        }

        // Pushes the body's solid colliders out of every other solid collider along the axis of
        // least overlap, dropping the velocity that points into the surface.
        private static void Resolve(Rigidbody2D rb)
        {
            // No friction or bounce applies: only the velocity pointing into the surface is
            // removed, while Unity's default physics material also adds friction.
            List<Collider2D> own = ActiveColliders().Where(c => !c.isTrigger && c.attachedRigidbody == rb).ToList();
            foreach (Collider2D mine in own)
            {
                foreach (Collider2D other in ActiveColliders())
                {
                    if (other.isTrigger || other.attachedRigidbody == rb) continue;
                    Bounds a = mine.bounds, b = other.bounds;
                    float ox = Mathf.Min(a.max.x - b.min.x, b.max.x - a.min.x);
                    float oy = Mathf.Min(a.max.y - b.min.y, b.max.y - a.min.y);
                    if (ox <= 0f || oy <= 0f) continue;
                    Vector2 normal = ox < oy ? new Vector2(Mathf.Sign(a.center.x - b.center.x), 0f) : new Vector2(0f, Mathf.Sign(a.center.y - b.center.y));
                    float depth = ox < oy ? ox : oy;
                    met[(mine, other)] = normal;
                    Rigidbody2D otherBody = other.attachedRigidbody;
                    bool shared = otherBody != null && otherBody.bodyType == RigidbodyType2D.Dynamic && otherBody.Active;
                    float share = shared ? otherBody.mass / (otherBody.mass + rb.mass) : 1f;
                    rb.position += normal * (depth * share);
                    if (shared) otherBody.position -= normal * (depth * (1f - share));
                    float into = Vector2.Dot(rb.linearVelocity, normal);
                    if (shared)
                    {
                        float otherInto = Vector2.Dot(otherBody.linearVelocity, normal);
                        if (into < otherInto)
                        {
                            float common = (into * rb.mass + otherInto * otherBody.mass) / (rb.mass + otherBody.mass);
                            rb.linearVelocity += normal * (common - into);
                            otherBody.linearVelocity += normal * (common - otherInto);
                        }
                    }
                    else if (into < 0f) rb.linearVelocity -= normal * into;
                }
            }
        }

        // Normal for 'self' from the axis of least overlap, pointing from 'other' toward 'self'.
        private static bool Contact(Collider2D self, Collider2D other, float skin, out Vector2 normal)
        {
            Bounds a = self.bounds, b = other.bounds;
            float ox = Mathf.Min(a.max.x - b.min.x, b.max.x - a.min.x) + skin;
            float oy = Mathf.Min(a.max.y - b.min.y, b.max.y - a.min.y) + skin;
            normal = ox < oy ? new Vector2(Mathf.Sign(a.center.x - b.center.x), 0f) : new Vector2(0f, Mathf.Sign(a.center.y - b.center.y));
            return ox > 0f && oy > 0f;
        }

        private static void SendMessages()
        {
            List<Collider2D> active = ActiveColliders().ToList();
            var nowTouching = new Dictionary<(Collider2D, Collider2D), Vector2>();
            var nowOverlapping = new HashSet<(Collider2D, Collider2D)>();
            // Layers play no part here: every pair of active colliders is checked, while Unity
            // skips pairs that its layer collision matrix turns off.
            for (int i = 0; i < active.Count; i++)
            {
                for (int j = i + 1; j < active.Count; j++)
                {
                    Collider2D a = active[i], b = active[j];
                    Rigidbody2D ra = a.attachedRigidbody, rbb = b.attachedRigidbody;
                    if (ra != null && ra == rbb) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        if ((ra == null && rbb == null) || !Contact(a, b, 0f, out _)) continue;
                        nowOverlapping.Add((a, b));
                    }
                    else if (met.TryGetValue((a, b), out Vector2 n)) nowTouching[(a, b)] = n;
                    else if (met.TryGetValue((b, a), out n)) nowTouching[(a, b)] = -n;
                    else if ((IsDynamic(a) || IsDynamic(b)) && Contact(a, b, ContactSkin, out n)) nowTouching[(a, b)] = n;
                }
            }
            foreach (var pair in nowOverlapping)
            {
                string message = overlapping.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Deliver(pair.Item1, message, pair.Item2);
                Deliver(pair.Item2, message, pair.Item1);
            }
            foreach (var pair in overlapping.Where(p => !nowOverlapping.Contains(p)).ToList())
            {
                Deliver(pair.Item1, "OnTriggerExit2D", pair.Item2);
                Deliver(pair.Item2, "OnTriggerExit2D", pair.Item1);
            }
            overlapping.Clear();
            overlapping.UnionWith(nowOverlapping);

            foreach (var entry in nowTouching)
            {
                string message = touching.ContainsKey(entry.Key) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                DeliverCollision(entry.Key.Item1, entry.Key.Item2, entry.Value, message);
                DeliverCollision(entry.Key.Item2, entry.Key.Item1, -entry.Value, message);
            }
            foreach (var entry in touching.Where(p => !nowTouching.ContainsKey(p.Key)).ToList())
            {
                DeliverCollision(entry.Key.Item1, entry.Key.Item2, entry.Value, "OnCollisionExit2D", true);
                DeliverCollision(entry.Key.Item2, entry.Key.Item1, -entry.Value, "OnCollisionExit2D", true);
            }
            touching.Clear();
            foreach (var entry in nowTouching) touching[entry.Key] = entry.Value;
        }

        // Unity sends a collider's messages to its own object and to its body's object.
        private static void Deliver(Collider2D self, string message, object arg)
        {
            if (self.destroyed) return;
            Engine.SendToObject(self.gameObject, message, arg);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToObject(rb.gameObject, message, arg);
        }

        private static void DeliverCollision(Collider2D self, Collider2D other, Vector2 normal, string message, bool exit = false)
        {
            if (self.destroyed) return;
            var collision = new Collision2D
            {
                collider = other,
                contacts = exit ? new ContactPoint2D[0] : new[] { new ContactPoint2D { normal = normal } }
            };
            Deliver(self, message, collision);
        }

        // ---- queries ----

        public static ColliderDistance2D Distance(Collider2D a, Collider2D b)
        {
            Bounds ba = a.bounds, bb = b.bounds;
            float gx = Mathf.Max(bb.min.x - ba.max.x, ba.min.x - bb.max.x);
            float gy = Mathf.Max(bb.min.y - ba.max.y, ba.min.y - bb.max.y);
            // Overlapping: minus the shallower penetration; apart: the gap between the boxes.
            float distance = gx < 0f && gy < 0f ? Mathf.Max(gx, gy) : new Vector2(Mathf.Max(0f, gx), Mathf.Max(0f, gy)).magnitude;
            return new ColliderDistance2D { distance = distance };
        }

        /// <summary>
        /// Takes no layer mask or depth range, unlike Unity's overloads, and the hits carry no
        /// normal. Every active collider, triggers included, can be hit.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in ActiveColliders())
            {
                if (RayBox(origin, dir, c.bounds, out float t) && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction, distance);
            int n = Mathf.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        // Slab test; a ray that starts inside a box hits it at distance 0.
        private static bool RayBox(Vector2 o, Vector2 d, Bounds b, out float t)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? b.min.x : b.min.y, hi = axis == 0 ? b.max.x : b.max.y;
                if (Mathf.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi) { t = 0f; return false; }
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) { t = 0f; return false; }
            }
            t = tMin;
            return true;
        }
    }
}
