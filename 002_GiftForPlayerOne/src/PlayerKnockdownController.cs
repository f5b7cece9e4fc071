/*
 * Runs a timed cycle from InControl to KnockedDown to Recovering and back to InControl, advanced
 * by Tick. TryKnockdown starts it, unless the player is already out of control or immune: it
 * drains momentum through SpeedMomentumController, stops spin, optionally pushes the body along a
 * separation direction, and starts the knockdown timer. When recovery ends, the player is pushed
 * clear of the collider that caused the hit and gets a short immunity. SetState tilts the optional
 * visual and raises StateChanged on every transition.
 */
using System;
using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Impact response: lose momentum, tumble, recover cleanly.
    /// </summary>
    [RequireComponent(typeof(SpeedMomentumController))]
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class PlayerKnockdownController : MonoBehaviour
    {
        [Header("Impact Response")]
        [SerializeField, Min(0f)] private float momentumLoss = 3f;
        [SerializeField, Min(0f)] private float knockdownDuration = 0.65f;
        [SerializeField, Min(0f)] private float recoveryDuration = 0.55f;
        [SerializeField, Min(0f)] private float recoveryImmunityDuration = 0.5f;
        [SerializeField, Range(0f, 90f)] private float knockedDownAngle = 70f;
        /// <summary>
        /// Applied as an impulse only when the caller gives a non-zero direction.
        /// </summary>
        [SerializeField, Min(0f)] private float separationImpulse = 1.25f;
        [SerializeField, Min(0f)] private float recoveryClearance = 0.08f;
        [SerializeField] private Transform visual;

        private SpeedMomentumController momentum;
        private Rigidbody2D body;
        private float stateTimer;
        /// <summary>
        /// Counts down in every state, so immunity wears off even while in control.
        /// </summary>
        private float immunityTimer;
        private Collider2D playerCollider;
        /// <summary>
        /// Kept only for the overlap check at the end of recovery, and cleared there.
        /// </summary>
        private Collider2D knockdownSource;
        private Vector2 lastSeparationDirection;

        public PlayerControlState State { get; private set; }
        public bool HasControl => State == PlayerControlState.InControl;
        public float RecoveryClearance => recoveryClearance;
        public event Action<PlayerControlState> StateChanged;

        private void Awake()
        {
            EnsureReferences();
        }

        private void Update()
        {
            Tick(Time.deltaTime);
        }

        public bool TryKnockdown(float additionalMomentumLoss = 0f)
        {
            // A zero direction means no impulse, and later separation falls back to Vector2.left.
            return TryKnockdown(Vector2.zero, additionalMomentumLoss);
        }

        public bool TryKnockdown(Vector2 separationDirection, float additionalMomentumLoss = 0f)
        {
            return TryKnockdown(separationDirection, null, additionalMomentumLoss);
        }

        public bool TryKnockdown(Vector2 separationDirection, Collider2D source, float additionalMomentumLoss = 0f)
        {
            // A hit during knockdown, recovery or immunity is ignored and reports false.
            if (!HasControl || immunityTimer > 0f)
            {
                return false;
            }

            EnsureReferences();

            knockdownSource = source;
            // The threshold is 0.001: for example (0.02, 0.02) has a squared length of 0.0008 and
            // so counts as no direction.
            lastSeparationDirection = separationDirection.sqrMagnitude > 0.001f ? separationDirection.normalized : Vector2.left;
            // Negative extra loss is ignored: an extra of -5 still removes the base 3.
            momentum.LoseMomentum(momentumLoss + Mathf.Max(0f, additionalMomentumLoss));
            // The body stays upright with rotation frozen; the tumble is shown only through the
            // visual.
            transform.rotation = Quaternion.identity;
            body.angularVelocity = 0f;
            body.freezeRotation = true;
            if (separationDirection.sqrMagnitude > 0.001f)
            {
                body.AddForce(lastSeparationDirection * separationImpulse, ForceMode2D.Impulse);
            }

            SetState(PlayerControlState.KnockedDown, knockdownDuration);
            return true;
        }

        public void Tick(float deltaTime)
        {
            // A negative delta is treated as zero, so timers never run backwards.
            var safeDelta = Mathf.Max(0f, deltaTime);
            immunityTimer = Mathf.Max(0f, immunityTimer - safeDelta);

            if (State == PlayerControlState.InControl)
            {
                return;
            }

            // Time past zero is not carried over; the next state starts with its full duration, so
            // by default control is lost for 0.65 + 0.55 = 1.2 s, followed by 0.5 s of immunity.
            stateTimer -= safeDelta;
            if (stateTimer > 0f)
            {
                return;
            }

            if (State == PlayerControlState.KnockedDown)
            {
                SetState(PlayerControlState.Recovering, recoveryDuration);
                return;
            }

            // The overlap is resolved before control returns, so the player is not left inside the
            // source of the hit.
            ResolveSourceOverlap();
            // Set before SetState so that StateChanged listeners already see the player as immune.
            immunityTimer = recoveryImmunityDuration;
            SetState(PlayerControlState.InControl, 0f);
        }

        private void SetState(PlayerControlState next, float duration)
        {
            State = next;
            stateTimer = duration;

            transform.rotation = Quaternion.identity;
            if (visual != null)
            {
                // The visual tilts by -70 degrees when knocked down, and its rotation is reset to
                // zero in every other state.
                var angle = next == PlayerControlState.KnockedDown ? -knockedDownAngle : 0f;
                visual.localRotation = Quaternion.Euler(0f, 0f, angle);
            }

            // Fires after State and the timer are set, so listeners read the new values.
            StateChanged?.Invoke(next);
        }

        private void EnsureReferences()
        {
            if (momentum == null)
            {
                momentum = GetComponent<SpeedMomentumController>();
            }

            if (body == null)
            {
                body = GetComponent<Rigidbody2D>();
            }

            if (playerCollider == null)
            {
                playerCollider = GetComponent<Collider2D>();
            }

            // Rotation is forced frozen on every call, not only when the body is first found.
            body.freezeRotation = true;
        }

        private void ResolveSourceOverlap()
        {
            if (playerCollider == null || knockdownSource == null)
            {
                return;
            }

            // Syncing first makes the distance query use the current transform positions.
            Physics2D.SyncTransforms();
            var distance = Physics2D.Distance(playerCollider, knockdownSource);
            if (distance.isOverlapped || distance.distance < recoveryClearance)
            {
                var overlap = Mathf.Max(0f, -distance.distance);
                var currentClearance = Mathf.Max(0f, distance.distance);
                // Example: overlapped by 0.1 (distance -0.1) moves 0.1 + 0.08 - 0 = 0.18; at a
                // 0.03 gap it moves 0.05. Both moves go along lastSeparationDirection.
                body.position += lastSeparationDirection * (overlap + recoveryClearance - currentClearance);
                Physics2D.SyncTransforms();
            }

            // The source is cleared even when no push was needed, so it is checked only once.
            knockdownSource = null;
        }
    }
}
