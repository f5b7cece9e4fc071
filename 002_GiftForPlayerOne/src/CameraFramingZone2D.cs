using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Trigger zone that scopes a different camera framing to the area it covers.
    /// On entering the player's volume, the perspective rig's framing is lifted
    /// by <see cref="extraHeight"/> and pushed back by
    /// <see cref="extraDistance"/> until they leave.
    ///
    /// The 2D follow fallback (<see cref="CameraFollow2D"/>) gets an offset
    /// override instead, restored on exit. Overlapping zones are not
    /// reference-counted: an exit resets the offsets back to the runner defaults.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class CameraFramingZone2D : MonoBehaviour
    {
        [SerializeField] private PerspectiveCameraRig2D perspectiveRig;
        [SerializeField] private float extraHeight = 3f;
        [SerializeField] private float extraDistance = 6f;
        [SerializeField] private CameraFollow2D followFallback;
        [Tooltip("Follow fallback offsets inside the zone, then the runner offsets restored on exit.")]
        [SerializeField] private Vector2 followOffsetInside = new Vector2(1f, 3.5f);
        [SerializeField] private Vector2 followOffsetRunner = new Vector2(3f, 1.5f);

        /// <summary>
        /// Reflects only the latest enter or exit, with no count of overlapping colliders.
        /// </summary>
        public bool PlayerInside => playerInside;

        private bool playerInside;

        private void Reset()
        {
            // Editor-only default; the zone works only as a trigger.
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Any child collider of the player triggers this, so a player with several colliders
            // applies it more than once.
            if (other.GetComponentInParent<PlayerMotor2D>() != null)
            {
                Apply(true);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.GetComponentInParent<PlayerMotor2D>() != null)
            {
                Apply(false);
            }
        }

        private void Apply(bool inside)
        {
            playerInside = inside;
            if (perspectiveRig != null)
            {
                // Zero on exit, not the previous value, so a second overlapping zone's framing is
                // lost.
                perspectiveRig.SetFramingOffset(inside ? extraHeight : 0f, inside ? extraDistance : 0f);
            }
            if (followFallback != null)
            {
                Vector2 o = inside ? followOffsetInside : followOffsetRunner;
                // These damping and dead-zone values match CameraFollow2D's defaults and overwrite
                // any custom ones on every enter and exit.
                followFallback.ApplyFollowSettings(o.x, o.y, 0.12f, 0.18f, 0.2f);
            }
        }
    }
}
