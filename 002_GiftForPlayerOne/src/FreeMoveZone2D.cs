/*
 * Hands auto-run control to the player while they are inside a box trigger. Entering claims the
 * motor's AutoRunOwner. Each FixedUpdate, while this zone still owns the motor, eases
 * AutoRunWeight toward 0 inside or 1 outside, at a rate that covers the full range in easeSeconds.
 * Ownership is released only once the weight is back at 1, and another zone claiming the motor
 * stops this one from touching it. Once the player is far enough past the left edge, an optional
 * blocker is moved just outside that edge, stretched to the zone's height and enabled; after
 * Awake, this component only ever enables it.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Lets the player walk themselves: while inside this zone the constant
    /// rightward auto-run eases off, player-controlled movement takes over, and
    /// the zone can drop a solid backtrack blocker behind them.
    /// Exiting eases rightward running back in. Speed momentum is not
    /// disturbed.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public sealed class FreeMoveZone2D : MonoBehaviour
    {
        [Tooltip("Seconds for the auto-run to ease out on entry (and back in on exit).")]
        [SerializeField, Min(0.01f)] private float easeSeconds = 1.2f;

        [Header("Backtrack blocker (optional)")]
        [Tooltip("Solid collider placed at the zone's left edge once the player is inside. Leave empty for no blocker.")]
        [SerializeField] private BoxCollider2D backtrackBlocker;
        [Tooltip("How far past the entry edge the player must be before the blocker closes.")]
        [SerializeField, Min(0.5f)] private float blockAfterDistance = 1.5f;

        private BoxCollider2D area;
        private PlayerMotor2D motor;
        private bool inside;

        public bool PlayerInside => inside;
        public bool BlockerActive => backtrackBlocker != null && backtrackBlocker.enabled;

        private void Reset()
        {
            GetComponent<BoxCollider2D>().isTrigger = true;
        }

        private void Awake()
        {
            area = GetComponent<BoxCollider2D>();
            if (backtrackBlocker != null)
            {
                backtrackBlocker.enabled = false;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            PlayerMotor2D candidate = other.GetComponentInParent<PlayerMotor2D>();
            if (candidate == null)
            {
                return;
            }
            // The latest motor to enter replaces any earlier one and takes ownership from
            // whichever component held it.
            motor = candidate;
            motor.AutoRunOwner = this;
            inside = true;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // An exit counts only for the motor that entered, and the reference is kept so
            // FixedUpdate can ease auto-run back in after the player leaves.
            if (motor != null && other.GetComponentInParent<PlayerMotor2D>() == motor)
            {
                inside = false;
            }
        }

        private void FixedUpdate()
        {
            if (motor == null || !ReferenceEquals(motor.AutoRunOwner, this))
            {
                return;
            }

            // 1 = normal rightward auto-run, 0 = player-controlled.
            float target = inside ? 0f : 1f;
            // With easeSeconds 1.2 and a 0.02 s fixed step, the weight moves about 0.0167 per
            // step, taking 60 steps to go from 1 to 0.
            motor.AutoRunWeight = Mathf.MoveTowards(
                motor.AutoRunWeight, target, Time.fixedDeltaTime / easeSeconds);

            if (!inside && motor.AutoRunWeight >= 1f)
            {
                motor.AutoRunOwner = null;
            }

            if (inside && backtrackBlocker != null && !backtrackBlocker.enabled)
            {
                TryCloseBehind();
            }
        }

        private void TryCloseBehind()
        {
            Vector2 center = (Vector2)transform.position + area.offset;
            float leftEdge = center.x - area.size.x * 0.5f;

            // With the zone's left edge at x 10 and blockAfterDistance 1.5, the blocker closes
            // once the player's body reaches x 11.5.
            if (motor.Body.position.x < leftEdge + blockAfterDistance)
            {
                return;
            }

            Transform blockerTransform = backtrackBlocker.transform;
            // Subtracting the blocker's own collider offset positions the collider rather than the
            // transform, so its right face sits on the zone's left edge.
            blockerTransform.position = new Vector3(
                leftEdge - backtrackBlocker.size.x * 0.5f - backtrackBlocker.offset.x,
                center.y - backtrackBlocker.offset.y,
                blockerTransform.position.z);
            // Height is matched to the zone, while the width stays as authored.
            backtrackBlocker.size = new Vector2(backtrackBlocker.size.x, area.size.y);
            backtrackBlocker.enabled = true;
        }
    }
}
