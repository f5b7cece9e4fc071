using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    // A sprite that reads as light or shadow, faded by the sun and the night.
    //
    //   cast shadow        a dark oval laid FLAT, stretched to the sun's length and turned with the sun
    //   contact shadow     a shadow that stays visible even when the sun is weak
    //   sun patch          a bright pool that fades with the sun and the night
    //   lamp pool          a bright pool under a lamp, brighter after dark
    //   rim light          an edge that shows in sun and, more faintly, at night
    //   follow             a blob that tracks a character and sits on the floor below it
    //
    // It is decoration only. Nothing here reads it back or affects gameplay.
    public sealed class SceneLight2D : MonoBehaviour
    {
        public enum Role { CastShadow, ContactShadow, SunPatch, LampPool, Rim, Follow }
        [SerializeField] Role role;

        // Sun state, shared by every light. This is environment state, not gameplay state.
        public static float SunAngle = -40f;      // degrees, the turn of cast shadows
        /// <summary>
        /// These statics are read on the next Apply, so lights update only as Tick reaches them.
        /// </summary>
        public static float SunLength = 1f;       // factor on a blob's authored length
        public static float SunStrength = 0.6f;   // how lit the scene is at all
        public static float Darkness;             // night curtain 0 day .. 1 night

        [SerializeField, Range(0f, 1f)] float strength = 0.5f;
        [Tooltip("CastShadow: longest shadow allowed here (world units), so it never leaves the floor.")]
        [SerializeField] float maxLength = 4f;
        [Tooltip("CastShadow: the caster's height (world units); the shadow length is this times the sun length.")]
        [SerializeField] float casterHeight = 1f;
        [SerializeField] Color color = Color.black;

        SpriteRenderer sr;
        Transform follow;
        SpriteRenderer followSource;
        float baseScaleY = 1f;

        public Role Kind => role;
        public float Alpha => sr != null ? sr.color.a : 0f;

        // A follow blob tracks the target. Rather than parent it, the shadow looks for the floor under the
        // target each frame: that is what keeps it on the ground.
        public void Follow(Transform target, SpriteRenderer source) { role = Role.Follow; follow = target; followSource = source; }

        // One list for the whole scene, so Tick can update the lights in batches.
        static readonly List<SceneLight2D> all = new List<SceneLight2D>();
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { all.Clear(); nextBatch = 0f; cursor = 0; SunAngle = -40f; SunLength = 1f; SunStrength = 0.6f; Darkness = 0f; }

        public void Configure(Role r, float alpha, Color c, float height = 1f, float longest = 4f)
        {
            role = r; strength = alpha; color = c; casterHeight = height; maxLength = longest;
            Apply();
        }

        void Awake()
        {
            sr = GetComponent<SpriteRenderer>();
            baseScaleY = transform.localScale.y;
        }

        /// <summary>
        /// Apply runs on enable so a light is right before the round-robin reaches it.
        /// </summary>
        void OnEnable() { all.Add(this); Apply(); }

        void OnDisable() => all.Remove(this);

        // Re-derives the lights in BATCHES rather than asking every light every frame, and only those near
        // the camera, so the cost is capped regardless of how many lights a world has.
        const float BatchInterval = 0.05f;
        const int MaxLightsPerBatch = 600;
        static float nextBatch; static int cursor;

        public static void Tick(float cameraX)
        {
            if (all.Count == 0) return;
            // Unscaled time, so lights keep updating while the game is paused or slowed.
            if (Time.unscaledTime < nextBatch) return;
            nextBatch = Time.unscaledTime + BatchInterval;
            // The cap is 600 lights per batch; with more registered, each light is reached once
            // every several batches.
            int budget = Mathf.Min(all.Count, MaxLightsPerBatch);
            // Round-robin from where the last batch stopped, so over enough batches every light is asked.
            for (int i = 0; i < budget; i++)
            {
                // The cursor advances before use, so it stays in range even after lights were
                // removed from the list.
                cursor = (cursor + 1) % all.Count;
                var l = all[cursor];
                // Follow blobs update themselves every frame; lights 60 units or more from the
                // camera keep their last look.
                if (l == null || l.role == Role.Follow || Mathf.Abs(l.transform.position.x - cameraX) >= 60f) continue;
                l.Apply();
            }
        }

        void LateUpdate()
        {
            if (role == Role.Follow) FollowTarget();
        }

        void Apply()
        {
            if (sr == null) sr = GetComponent<SpriteRenderer>();
            if (sr == null) return;
            float alpha;
            switch (role)
            {
                case Role.CastShadow:
                    // A longer shadow it is, and it is drawn longer: the sprite's vertical axis is stretched
                    // to the shadow's length, so the soft oval lengthens instead of scaling evenly.
                    float length = Mathf.Min(casterHeight * SunLength, maxLength);
                    float spriteH = sr.sprite != null ? sr.sprite.rect.height / sr.sprite.pixelsPerUnit : 1f;
                    var scale = transform.localScale;
                    // Divided by the parent's scale so the world length equals the shadow length;
                    // the 0.01 floor avoids dividing by zero.
                    scale.y = length / Mathf.Max(0.01f, spriteH * ParentScale());
                    transform.localScale = scale;
                    // Laid flat on the floor and turned with the sun.
                    transform.rotation = Quaternion.AngleAxis(SunAngle, Vector3.up) * Quaternion.Euler(90f, 0f, 0f);
                    alpha = strength * Mathf.Clamp01(SunStrength);
                    break;
                case Role.ContactShadow:
                    // Never fades below 55% of its strength, even with no sun.
                    alpha = strength * (0.55f + 0.45f * SunStrength);
                    break;
                case Role.SunPatch:
                    alpha = strength * Mathf.Clamp01(SunStrength) * (1f - Darkness);
                    break;
                case Role.LampPool:
                    // A lamp pool brightens with the night.
                    alpha = strength * (0.2f + 0.8f * Darkness);
                    break;
                case Role.Rim:
                    // At full night with no sun this is 0.45 + 0.55 x 0.6 = 0.78 of strength.
                    alpha = strength * (0.45f + 0.55f * Mathf.Max(SunStrength, Darkness * 0.6f));
                    break;
                default:
                    return;
            }
            var c = color;
            c.a = alpha;
            sr.color = c;
        }

        float ParentScale()
        {
            // The caster's body is squashed; the shadow must not inherit that.
            return transform.parent != null ? Mathf.Abs(transform.parent.lossyScale.y) : 1f;
        }

        void FollowTarget()
        {
            if (follow == null || sr == null) return;
            Vector2 from = follow.position;
            // The floor under the target: the nearest solid thing below it. Skipping its own colliders is
            // what keeps the shadow from landing on it.
            RaycastHit2D hit = default;
            // RaycastAll returns hits by distance, so the first non-trigger hit outside the target
            // is the nearest floor.
            foreach (var h in Physics2D.RaycastAll(from, Vector2.down, 14f))
            {
                if (h.collider.isTrigger || h.collider.transform.IsChildOf(follow)) continue;
                hit = h;
                break;
            }
            // Nothing within 14 units below hides the shadow rather than leaving it at its old
            // place.
            if (hit.collider == null) { sr.color = new Color(0, 0, 0, 0); return; }
            float feet = from.y - 0.9f;
            // The shadow fades and shrinks as the feet rise: 3.5 units above the floor gives gap
            // 0.5, and 7 or more gives 0.
            float gap = Mathf.Clamp01(1f - (feet - hit.point.y) / 7f);
            transform.position = new Vector3(from.x, hit.point.y + 0.02f, follow.position.z + 0.02f);
            transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            transform.localScale = new Vector3(Mathf.Lerp(0.5f, 1f, gap), Mathf.Lerp(0.5f, 1f, gap), 1f);
            sr.color = new Color(0f, 0f, 0f, strength * gap * (0.6f + 0.4f * SunStrength));
            _ = followSource;
        }
    }

}
