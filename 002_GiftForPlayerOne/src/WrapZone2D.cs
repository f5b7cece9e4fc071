using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// An invisible box that wraps the character around, so nothing falls forever and nothing walks
    /// off the level into a void.
    ///
    /// <para><b>Sideways</b>: cross the right edge of the box and you come back in at the left edge,
    /// ballpark 0.5u in, rather than being boxed into an invisible corner. The camera moves along with
    /// you, so the world doesn't visibly slide when you cross.</para>
    ///
    /// <para><b>Bottom</b>: fall below the camera's view and you reappear above it. Only while you're
    /// <i>not</i> grounded, and only a limited number of times while falling, so this can never turn into
    /// a trick where standing still gets you free height. The camera doesn't move.</para>
    ///
    /// <para>"The bottom edge of the camera" is read off the camera itself
    /// (<c>WorldToViewportPoint(...).y = 0</c>), not taken from the zone, so it stays right when the camera is
    /// perspective and when the camera follows the player.</para>
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    [DefaultExecutionOrder(100)]   // after the controller's FixedUpdate
    public sealed class WrapZone2D : MonoBehaviour
    {
        [Header("Sideways wrap (box right edge -> box left edge)")]
        [SerializeField] private bool wrapSideways = true;
        [Tooltip("How far inside the left edge the player reappears.")]
        [SerializeField, Min(0f)] private float reenterInset = 0.5f;

        [Header("Bottom wrap (below the view -> above the view)")]
        [SerializeField] private bool wrapBottom = true;
        [Tooltip("How far below the bottom edge of the view (world units) the player must be before wrapping.")]
        [SerializeField, Min(0f)] private float belowViewMargin = 1f;
        [Tooltip("How far above the top edge of the view (world units) the player reappears.")]
        [SerializeField, Min(0f)] private float respawnAboveView = 2f;
        [Tooltip("After this many bottom wraps without landing, the player is let fall to the floor instead.")]
        [SerializeField, Min(1)] private int maxBottomWrapsInAir = 3;

        [Tooltip("Camera whose view defines 'off screen'. Empty = the main / first active camera.")]
        [SerializeField] private Camera viewCamera;

        [Tooltip("Cameras moved along with a sideways wrap. Empty = found automatically.")]
        [SerializeField] private PerspectiveCameraRig2D perspectiveRig;
        [SerializeField] private CameraFollow2D followRig;

        /// <summary>
        /// Set in Awake; its offset and size are added to the world position unscaled, so the edges
        /// assume the zone's transform is unscaled and unrotated.
        /// </summary>
        private BoxCollider2D  band;
        private PlayerMotor2D  motor;
        private bool           hasView;
        private float          viewBottom;      // world Y of the bottom edge of the view
        private float          viewTop;         // world Y of the top edge of the view
        private int            bottomWrapsInAir;

        /// <summary>Times the player has crossed sideways through the band.</summary>
        public int SidewaysWraps { get; private set; }
        /// <summary>Times the player was let back in from below the view.</summary>
        public int BottomWraps   { get; private set; }

        /// <summary>
        /// Editor-only callback when the component is added or reset: the box starts as a trigger,
        /// so the player passes through and OnTriggerEnter2D fires.
        /// </summary>
        private void Reset()
        {
            GetComponent<BoxCollider2D>().isTrigger = true;
        }

        private void Awake()
        {
            band = GetComponent<BoxCollider2D>();
            if (perspectiveRig == null)
            {
                perspectiveRig = FindAnyObjectByType<PerspectiveCameraRig2D>(FindObjectsInactive.Include);
            }

            if (followRig == null)
            {
                followRig = FindAnyObjectByType<CameraFollow2D>(FindObjectsInactive.Include);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The collider that entered may sit on a child of the player's object.
            PlayerMotor2D candidate = other.GetComponentInParent<PlayerMotor2D>();
            if (candidate != null)
            {
                // Kept after the player leaves the trigger and never cleared, which is why
                // FixedUpdate tests the band edges by position instead of relying on trigger
                // contact.
                motor = candidate;
            }
        }

        private void FixedUpdate()
        {
            // Does nothing until a player has entered the trigger at least once.
            if (motor == null)
            {
                return;
            }

            Rigidbody2D body = motor.Body;
            Vector2 pos      = body.position;
            Vector2 center   = (Vector2)transform.position + band.offset;
            float   left     = center.x - band.size.x * 0.5f;
            float   right    = center.x + band.size.x * 0.5f;
            float   bandBot  = center.y - band.size.y * 0.5f;
            float   bandTop  = center.y + band.size.y * 0.5f;

            bool inBand   = pos.y >= bandBot && pos.y <= bandTop;
            bool inBandX  = pos.x >= left && pos.x <= right;

            // The camera follows the player, so the view is only remembered while the player is standing
            // on something inside the band and not climbing out of it. Otherwise the last good reading is used.
            bool standing = motor.IsGrounded && body.linearVelocity.y <= 0.01f;
            // A grounded player moving upward faster than 0.01 u/s is not treated as standing, so
            // the view is not re-read mid-climb.
            if (standing && inBand && inBandX)
            {
                RememberView(pos);
                bottomWrapsInAir = 0;
            }

            // One band, two edges: go *through* the right edge and you come back in the left edge.
            // One fixed-step advance can put the player past the edge before this runs, so the
            // overshoot is carried over to the left edge.
            if (wrapSideways && inBand && pos.x > right && pos.x < right + 3f)
            {
                // Only overshoots under 3u wrap. With left -10, right 10, inset 0.5 and x 10.4,
                // the overshoot 0.4 puts the player at -9.1.
                float into = pos.x - right;
                Teleport(body, new Vector2(left + reenterInset + into, pos.y), shiftCameras: true);
                SidewaysWraps++;
                // Returns so a sideways wrap and a bottom wrap never happen in the same step.
                return;
            }

            // Fallen out the bottom: come back in above the view, and let the camera stay put.
            // Only while in the air, and not forever.
            if (wrapBottom && hasView && inBandX && !motor.IsGrounded
                && pos.y < viewBottom - belowViewMargin && bottomWrapsInAir < maxBottomWrapsInAir)
            {
                // With viewBottom -5, margin 1 and viewTop 5, falling below -6 puts the player at
                // y 7. Velocity is left as it is, so the fall carries on.
                Teleport(body, new Vector2(pos.x, viewTop + respawnAboveView), shiftCameras: false);
                bottomWrapsInAir++;
                BottomWraps++;
            }
        }

        /// <summary>
        /// The delta is taken before the move. Both the body and the transform are set, so the
        /// transform is already at the new place before the next physics step.
        /// </summary>
        private void Teleport(Rigidbody2D body, Vector2 to, bool shiftCameras)
        {
            // How far the player moved — the camera moves by the same amount so the framing holds.
            Vector3 delta = to - body.position;

            body.position = to;
            motor.transform.position = new Vector3(to.x, to.y, motor.transform.position.z);

            // A bottom wrap keeps the camera where it is.
            if (!shiftCameras)
            {
                return;
            }

            if (perspectiveRig != null && perspectiveRig.isActiveAndEnabled)
            {
                perspectiveRig.ShiftBy(delta);
            }

            if (followRig != null && followRig.isActiveAndEnabled)
            {
                followRig.ShiftBy(delta);
            }
        }

        // ------------------------------------------------------------------ camera view

        private void RememberView(Vector2 at)
        {
            Camera view = ResolveCamera();
            // Set even with no camera, so bottom wrapping still has a view to use: 8u either side
            // of the player.
            hasView = true;

            if (view == null)
            {
                viewBottom = at.y - 8f;
                viewTop    = at.y + 8f;
                return;
            }

            // Read the view off the camera rather than guessing from an orthographic size, so the band
            // is right for a perspective camera too, and keeps being right when the camera follows.
            Vector3 viewportPoint = view.WorldToViewportPoint(new Vector3(at.x, at.y, 0f));
            // Uses the player's viewport column, so a perspective view's edges are read straight
            // above and below the player.
            viewBottom = PlaneY(view, new Vector2(viewportPoint.x, 0f), at.y - 8f);
            viewTop    = PlaneY(view, new Vector2(viewportPoint.x, 1f), at.y + 8f);
        }

        /// <summary>World Y at which a point in the viewport meets the level's z=0 plane. For an orthographic
        /// camera this is just the vertical edge of the view; for a perspective one it is where that viewport
        /// row hits the plane.</summary>
        private static float PlaneY(Camera view, Vector2 viewport, float fallback)
        {
            Ray ray = view.ViewportPointToRay(new Vector3(viewport.x, viewport.y, 0f));
            // A ray parallel to the z=0 plane never meets it.
            if (Mathf.Abs(ray.direction.z) < 0.0001f)
            {
                return fallback;
            }

            // The level lives at z=0; intersect the ray with that plane.
            float t = -ray.origin.z / ray.direction.z;
            // Written as !(t > 0) so a NaN is caught too, along with a plane behind the camera.
            if (!(t > 0f))
            {
                return fallback;
            }

            return (ray.origin + ray.direction * t).y;
        }

        /// <summary>
        /// Order: the assigned camera if active, then Camera.main, then the first active camera;
        /// null if none.
        /// </summary>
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

            Camera[] all = Camera.allCameras;
            for (int index = 0; index < all.Length; index++)
            {
                if (all[index].isActiveAndEnabled)
                {
                    return all[index];
                }
            }

            return null;
        }
    }
}
