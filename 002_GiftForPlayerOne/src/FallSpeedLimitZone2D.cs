/*
 * On each physics step that the player stays in the trigger while airborne, clamps downward speed
 * to maxFallSpeed and lowers any momentum above driftMomentum to that value; grounded players pass
 * through untouched.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Clamps downward speed and caps momentum while the player is airborne
    /// in the volume, turning a fall into a slow, steerable drift.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class FallSpeedLimitZone2D : MonoBehaviour
    {
        [SerializeField, Min(0.5f)] private float maxFallSpeed = 4f;
        [Tooltip("Momentum ceiling while falling; horizontal drift = momentum x air control.")]
        [SerializeField, Min(0f)] private float driftMomentum = 1.5f;

        public float MaxFallSpeed => maxFallSpeed;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            PlayerMotor2D motor = other.GetComponentInParent<PlayerMotor2D>();
            if (motor == null || motor.IsGrounded)
            {
                return;
            }

            Vector2 velocity = motor.Body.linearVelocity;
            // Only falls that exceed the limit are changed: with maxFallSpeed 4, a y velocity of
            // -7 becomes -4, while -2 or any upward speed is left alone.
            if (velocity.y < -maxFallSpeed)
            {
                motor.Body.linearVelocity = new Vector2(velocity.x, -maxFallSpeed);
            }

            // Looked up on the motor's own object, not its parents.
            SpeedMomentumController controller = motor.GetComponent<SpeedMomentumController>();
            if (controller != null && controller.CurrentSpeed > driftMomentum)
            {
                controller.SetMomentum(driftMomentum);
            }
        }
    }
}
