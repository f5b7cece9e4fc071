using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Unlimited consequence-free safety net: while the player is airborne in
    /// this volume and has fallen far enough, they are returned above the
    /// last ground surface they stood on. In drop-distance mode "far enough"
    /// is a fixed drop; in off-screen mode it is below the view remembered at
    /// that surface, and the player then falls straight back in from above
    /// the view. Runs late so it overwrites earlier velocity changes.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [DefaultExecutionOrder(100)]
    public sealed class FallRecoveryZone2D : MonoBehaviour
    {
        public enum Mode
        {
            DropDistance = 0,
            OffScreen = 1,
        }

        [SerializeField] private Mode mode;

        [Header("Drop Distance")]
        [SerializeField, Min(0.5f)] private float maxDrop = 4.5f;
        [SerializeField, Min(0f)] private float dropInHeight = 1.5f;

        [Header("Off Screen")]
        [Tooltip("Camera whose view defines 'off screen'. Empty = the main / first active camera.")]
        [SerializeField] private Camera viewCamera;
        [Tooltip("How far below the bottom edge of the view (world units) the player must be before recovering.")]
        [SerializeField, Min(0f)] private float belowViewMargin = 1f;
        [Tooltip("How far above the top edge of the view (world units) the player reappears before dropping back in.")]
        [SerializeField, Min(0f)] private float respawnAboveView = 2f;
        [Tooltip("Longest the straight drop-in may last before normal control resumes.")]
        [SerializeField, Min(0.5f)] private float maxDropInSeconds = 4f;

        /// <summary>
        /// Fixed buffer: at most four hits are seen per cast, including the player's own collider.
        /// </summary>
        private readonly RaycastHit2D[] hits = new RaycastHit2D[4];

        private Vector2 safePoint;
        private bool hasSafePoint;
        private float safeViewBottom;
        private float safeViewTop;
        private Rigidbody2D droppingIn;
        private float dropInTimer;

        public int Recoveries { get; private set; }
        public Mode RecoveryMode => mode;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            PlayerMotor2D motor = other.GetComponentInParent<PlayerMotor2D>();
            if (motor == null)
            {
                return;
            }

            Rigidbody2D body = motor.Body;
            // Only a resting or descending grounded player updates the safe point, so the take-off
            // moment of a jump is not stored.
            if (motor.IsGrounded && body.linearVelocity.y <= 0.01f)
            {
                // The view is remembered only when a surface was found, keeping the point and the
                // view in step.
                if (RememberSurfaceBelow(body) && mode == Mode.OffScreen)
                {
                    RememberView(body.position);
                }
                return;
            }

            // No recovery before the first ground contact in this zone, and none while a drop-in
            // is still running.
            if (!hasSafePoint || droppingIn != null)
            {
                return;
            }

            if (mode == Mode.DropDistance)
            {
                // Example: safe y 3, max drop 4.5: recovery fires once the player is at y -1.5 or
                // below.
                if (body.position.y > safePoint.y - maxDrop)
                {
                    return;
                }

                // Drop the player back in gently instead of granting control
                // above the pit; normal play resumes the instant they land.
                body.position = safePoint + Vector2.up * dropInHeight;
                body.linearVelocity = Vector2.zero;
            }
            else
            {
                if (body.position.y > safeViewBottom - belowViewMargin)
                {
                    return;
                }

                // Uses the view top stored at the safe point, not the current camera, which may
                // have followed the fall.
                body.position = new Vector2(safePoint.x, safeViewTop + respawnAboveView);
                body.linearVelocity = Vector2.zero;
                droppingIn = body;
                dropInTimer = maxDropInSeconds;
            }

            // Counts both modes; there is no upper limit.
            Recoveries++;
        }

        // While dropping back in from above the view, horizontal speed is held
        // at zero until the player lands or the time limit runs out.
        private void FixedUpdate()
        {
            if (droppingIn == null)
            {
                return;
            }

            dropInTimer -= Time.fixedDeltaTime;
            // Fetched on the body's own object, unlike the parent lookup in the trigger.
            PlayerMotor2D motor = droppingIn.GetComponent<PlayerMotor2D>();
            if (dropInTimer <= 0f || (motor != null && motor.IsGrounded))
            {
                droppingIn = null;
                return;
            }

            // Re-applied every physics step because other movement code would otherwise restore
            // horizontal speed.
            droppingIn.linearVelocity = new Vector2(0f, droppingIn.linearVelocity.y);
        }

        // The nearest ground surface directly under the player becomes the
        // recovery point: wide surfaces keep the player's x away from the
        // edges, narrow ones use their centre.
        private bool RememberSurfaceBelow(Rigidbody2D body)
        {
            // Cast from the body's centre, 2 units down, so only ground close under the player
            // counts.
            int count = Physics2D.RaycastNonAlloc(body.position, Vector2.down, hits, 2f);
            for (int i = 0; i < count; i++)
            {
                Collider2D hitCollider = hits[i].collider;
                // Skips the player's own colliders, triggers and anything not marked as ground.
                if (hitCollider.attachedRigidbody == body || hitCollider.isTrigger
                    || hitCollider.GetComponent<GroundSurface2D>() == null)
                {
                    continue;
                }

                Bounds bounds = hitCollider.bounds;
                // Example: a 20-unit platform from x 0 to 20 clamps x to 2..18; a 6-unit one
                // always uses its centre.
                float x = bounds.size.x > 8f
                    ? Mathf.Clamp(body.position.x, bounds.min.x + 2f, bounds.max.x - 2f)
                    : bounds.center.x;
                // Keeps the player's current y, not the surface top, so the respawn height is
                // relative to where they stood.
                safePoint = new Vector2(x, body.position.y);
                hasSafePoint = true;
                return true;
            }
            return false;
        }

        private void RememberView(Vector2 at)
        {
            Camera view = ResolveCamera();
            if (view == null)
            {
                // Without any camera, a fixed 8-unit band above and below stands in for the view.
                safeViewBottom = at.y - 8f;
                safeViewTop = at.y + 8f;
                return;
            }

            // Only the viewport x of the player is used; the edges are then sampled straight above
            // and below on screen.
            Vector3 viewportPoint = view.WorldToViewportPoint(new Vector3(at.x, at.y, 0f));
            safeViewBottom = PlaneY(view, new Vector2(viewportPoint.x, 0f), at.y - 8f);
            safeViewTop = PlaneY(view, new Vector2(viewportPoint.x, 1f), at.y + 8f);
        }

        // World y where the ray through the given viewport point meets the z = 0 plane.
        private static float PlaneY(Camera view, Vector2 viewport, float fallback)
        {
            Ray ray = view.ViewportPointToRay(new Vector3(viewport.x, viewport.y, 0f));
            // A ray parallel to the z = 0 plane never meets it.
            if (Mathf.Abs(ray.direction.z) < 0.0001f)
            {
                return fallback;
            }

            float distance = -ray.origin.z / ray.direction.z;
            // Also rejects NaN, and planes behind the camera.
            if (!(distance > 0f))
            {
                return fallback;
            }

            return (ray.origin + ray.direction * distance).y;
        }

        private Camera ResolveCamera()
        {
            if (viewCamera != null && viewCamera.isActiveAndEnabled)
            {
                return viewCamera;
            }
            if (Camera.main != null)
            {
                return Camera.main;
            }
            // Order of Camera.allCameras decides which active camera wins when there is no main
            // one.
            foreach (Camera candidate in Camera.allCameras)
            {
                if (candidate.isActiveAndEnabled)
                {
                    return candidate;
                }
            }
            return null;
        }
    }
}
