using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Spatial speed transition between authored X anchors.
    /// Before B the result is startSpeed; between B and C the 0..1 progress is shaped
    /// by the curve; from C onward the result is endSpeed. The profile owns the
    /// player's speed while the player is between A and D. Only X is used.
    ///
    /// After a knockdown the player eases back to the profile value at a bounded rate.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SpatialSpeedProfile : MonoBehaviour
    {
        [Header("Speed")]
        [SerializeField, Min(0f), FormerlySerializedAs("normalSpeed")] private float startSpeed = 6.5f;
        [SerializeField, Min(0f), FormerlySerializedAs("fastSpeed")] private float endSpeed = 11f;

        [Header("Anchors (only X is used)")]
        [SerializeField, FormerlySerializedAs("anchorA_SectionStart")] private Transform aStart;
        [SerializeField, FormerlySerializedAs("anchorB_AccelerationStart")] private Transform bTransitionStart;
        [SerializeField, FormerlySerializedAs("anchorC_AccelerationEnd")] private Transform cTransitionEnd;
        [SerializeField, FormerlySerializedAs("anchorD_SectionEnd")] private Transform dEnd;

        [Header("Transition (B→C)")]
        [Tooltip("x = spatial progress from B to C (0..1), y = blend from Start Speed (0) to End Speed (1).")]
        [SerializeField, FormerlySerializedAs("accelerationCurve")] private AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Tooltip("Optional. Found automatically at runtime when empty.")]
        [SerializeField, FormerlySerializedAs("playerSpeedController")] private SpeedMomentumController player;

        [Header("Advanced")]
        [Tooltip("After a knockdown the run eases back to the profile speed at this rate (units/s²) instead of snapping.")]
        [SerializeField, Min(0.1f)] private float catchUpRate = 6f;

        private PlayerKnockdownController knockdown;
        private bool easingBack;

        public float StartSpeed => startSpeed;
        public float EndSpeed => endSpeed;

        public bool HasAnchors
        {
            get
            {
                return aStart != null && bTransitionStart != null && cTransitionEnd != null && dEnd != null;
            }
        }
        public float AX => aStart != null ? aStart.position.x : 0f;
        public float BX => bTransitionStart != null ? bTransitionStart.position.x : 0f;
        public float CX => cTransitionEnd != null ? cTransitionEnd.position.x : 0f;
        public float DX => dEnd != null ? dEnd.position.x : 0f;
        public bool AnchorsOrdered => HasAnchors && AX <= BX && BX <= CX && CX <= DX;

        /// <summary>The profile owns the player's speed while x lies in [A, D).</summary>
        public bool Contains(float x) => HasAnchors && x >= AX && x < DX;

        /// <summary>The profile speed for a player at this X (instance curve; B..C, constants outside).</summary>
        public float Evaluate(float x)
        {
            // Only B and C shape the speed; A and D only decide whether the profile applies.
            return Evaluate(x, BX, CX, startSpeed, endSpeed, curve);
        }

        /// <summary>Pure profile: constant start before B, scaled shape at B..C, constant end from C.</summary>
        public static float Evaluate(float x, float b, float c, float start, float end, AnimationCurve shape)
        {
            if (x < b) return start;
            if (x >= c) return end;
            // The lower limit on the span keeps B == C from dividing by zero; that case never gets
            // here because x >= c has already returned end.
            float t = Mathf.Clamp01((x - b) / Mathf.Max(0.0001f, c - b));
            float scaled = shape != null ? shape.Evaluate(t) : t;
            // Unclamped, so curve keys outside 0..1 can go past startSpeed or endSpeed;
            // SetMomentum still clamps to the controller's limits.
            return Mathf.LerpUnclamped(start, end, scaled);
        }

        private void Awake()
        {
            if (player == null) player = FindAnyObjectByType<SpeedMomentumController>();
            if (player != null) knockdown = player.GetComponent<PlayerKnockdownController>();
        }

        private void FixedUpdate()
        {
            // Profile ownership is half-open: D itself belongs to whatever comes after.
            if (player == null || !HasAnchors) return;
            float x = player.transform.position.x;

            if (!Contains(x))
            {
                easingBack = false;
                return; // outside the zone other sources own the speed
            }

            // While knocked down leave the speed to the knockdown controller
            // and ease back once control returns.
            if (knockdown != null && !knockdown.HasControl)
            {
                easingBack = true;
                return;
            }

            float target = Evaluate(x);
            // Outside of recovery the profile snaps the speed to the target every physics step,
            // overriding the momentum controller's own Tick.
            if (!easingBack)
            {
                player.SetMomentum(target);
                return;
            }
            // catchUpRate is in units/s²: at 6, a drop from 11 to 6.5 takes about 0.75 s to
            // recover.
            float eased = Mathf.MoveTowards(player.CurrentSpeed, target, catchUpRate * Time.fixedDeltaTime);
            player.SetMomentum(eased);
            // Within 0.01 the ease counts as finished and the profile goes back to setting the
            // speed directly.
            if (Mathf.Abs(eased - target) < 0.01f) easingBack = false;
        }

        /// <summary>Diagnostic: speed-affecting markers/zones overlapping this A..D span that are
        /// independent of this profile (their own X extent, not A.X..D.X).</summary>
        public List<Component> FindCompetingSpeedSources()
        {
            var found = new List<Component>();
            if (!HasAnchors) return found;
            // Min and max allow for anchors placed with D left of A.
            float lo = Mathf.Min(AX, DX), hi = Mathf.Max(AX, DX);

            void Scan<T>() where T : Component
            {
                foreach (var t in FindObjectsByType<T>(FindObjectsInactive.Exclude))
                {
                    if (t is Behaviour b && !b.enabled) continue;
                    if (t.gameObject.scene != gameObject.scene) continue;
                    var (minX, maxX) = XExtent(t);
                    // A source counts when any part of its X extent overlaps [lo, hi); touching at
                    // hi does not count.
                    if (maxX < lo || minX >= hi) continue;
                    found.Add(t);
                }
            }

            Scan<MomentumSetTrigger2D>();
            Scan<MomentumCeilingZone2D>();
            Scan<FallSpeedLimitZone2D>();

            foreach (var other in FindObjectsByType<SpatialSpeedProfile>(FindObjectsInactive.Exclude))
            {
                if (other == this || !other.enabled || !other.HasAnchors) continue;
                // Any overlap of the X spans counts, not only containment of one corner.
                if (other.AX >= hi || other.DX <= lo) continue;
                found.Add(other);
            }
            return found;
        }

        private static (float minX, float maxX) XExtent(Component source)
        {
            float fallback = source.transform.position.x;
            var box = source.GetComponent<BoxCollider2D>();
            // Without a BoxCollider2D the extent is just the object's X position.
            if (box == null) return (fallback, fallback);
            float halfW = Mathf.Abs(box.size.x * source.transform.lossyScale.x) * 0.5f;
            float centerX = source.transform.TransformPoint(box.offset).x;
            return (centerX - halfW, centerX + halfW);
        }
    }
}
