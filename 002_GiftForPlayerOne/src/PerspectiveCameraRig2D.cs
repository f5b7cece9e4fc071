/*
 * Keeps a camera following a target in a 2D scene, in one of three modes: an orthographic
 * baseline, a fixed-pitch perspective, or a perspective whose pitch follows jump height. Update
 * only reads the debug hotkeys. LateUpdate calls UpdateRig each frame, which smooths X with a
 * velocity-driven look-ahead, smooths Y toward the target height plus offsets, sets Z at a fixed
 * distance, eases the pitch and then reapplies the projection. Other code can ease in framing
 * offsets, add FOV, height and horizontal extras, move the rig with ShiftBy, or retarget, which
 * reseeds the per-target state that InitializeFromTarget sets up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Awake and ApplyProjection fall back to GetComponent&lt;Camera&gt;, which this attribute
    /// makes sure can succeed.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public sealed class PerspectiveCameraRig2D : MonoBehaviour
    {
        [SerializeField] private Camera controlledCamera;
        [SerializeField] private Transform target;
        /// <summary>
        /// When this is null, X velocity is estimated from position differences and grounded is
        /// always false, so stableGroundHeight keeps its seeded value and height-aware pitch
        /// applies every frame.
        /// </summary>
        [SerializeField] private PlayerMotor2D playerMotor;// optional velocity source
        [SerializeField] private Text modeLabel;
        [Header("Projection / Mode Debug")]
        [SerializeField] private PerspectiveCameraTestMode mode = PerspectiveCameraTestMode.PerspectiveHeightAware;
        [SerializeField, Tooltip("Mode 3 only: toggle with H to compare simple pitch against fixed pitch. Position follow is identical.")] private bool enableHeightAwarePitch = true;
        [Header("Orthographic Baseline")]
        [SerializeField, Min(0.1f)] private float orthographicSize = 5.5f;
        [SerializeField] private float orthographicHeightOffset = 1.5f;
        [Header("Perspective")]
        [SerializeField, Range(15f, 60f)] private float fieldOfView = 32f;
        [SerializeField, Min(1f)] private float zDistance = 15f;
        [SerializeField] private float baseHeightOffset = 3f;
        /// <summary>
        /// Used as the resting pitch in both perspective modes and as the starting pitch after
        /// seeding.
        /// </summary>
        [Tooltip("Signed X rotation in degrees. Positive Pitch looks downward; Negative Pitch looks upward."), SerializeField, Range(-20f, 30f)] private float basePitch = 1f;
        [Header("Follow")]
        [SerializeField, Min(0.01f)] private float horizontalSmoothTime = 0.055f;
        [SerializeField, Min(0.01f)] private float verticalSmoothTime = 0.13f;
        [SerializeField, Min(0f)] private float lookAheadX = 2.2f;
        [SerializeField, Min(0.01f)] private float lookAheadSmoothTime = 0.1f;
        [Header("Height Response")]
        [SerializeField, Range(0f, 1f)] private float jumpHeightInfluence = 0.25f;
        [SerializeField] private float heightToPitchInfluence = 1.5f;
        [SerializeField, Min(0f)] private float groundedSettleTime = 0.08f;
        [SerializeField, Min(0.01f)] private float pitchSmoothTime = 0.2f;
        /// <summary>
        /// If minPitch and maxPitch are swapped, UpdateRig still clamps to the range between them.
        /// </summary>
        [SerializeField, Tooltip("Maximum upward look. Negative values rotate the camera upward.")] private float minPitch = -2.5f;
        [SerializeField, Tooltip("Maximum downward look. Positive values rotate the camera downward.")] private float maxPitch = 4f;

        private float horizontalVelocity;// SmoothDamp follow X
        private float verticalVelocity;// SmoothDamp follow Y
        private float lookAheadVelocity;
        private float pitchVelocity;// SmoothDampAngle current pitch
        private float smoothedLookAhead;// current look-ahead offset
        private float stableGroundHeight;// last settled floor Y
        private float groundedTimer;// still-on-ground time
        private float currentPitch;// applied camera-x pitch
        /// <summary>
        /// Last seen target X, used to estimate velocity by finite difference when no motor is set.
        /// </summary>
        private float previousTargetX;
        private bool initialized;// follow state seeded
        /// <summary>
        /// The current framing values ease toward the targets set by SetFramingOffset, using a
        /// fixed smooth time of 0.8 s.
        /// </summary>
        private float framingHeight;
        private float framingDistance;
        private float framingHeightTarget;
        private float framingDistanceTarget;
        private float framingHeightVelocity;
        private float framingDistanceVelocity;

        public PerspectiveCameraTestMode Mode => mode;// currently-applied projection
        public float StableGroundHeight => stableGroundHeight;
        public float CurrentPitch => currentPitch;
        public float FramingHeight => framingHeight;
        public float FramingDistance => framingDistance;

        /// <summary>
        /// These extras are not eased on their own; the X and Y extras go into the follow targets,
        /// and the FOV extra is clamped in ApplyProjection.
        /// </summary>
        public float FieldOfViewOffset { get; set; }
        public float HeightOffsetExtra { get; set; }
        public float HorizontalOffsetExtra { get; set; }

        private void Awake()
        {
            if (controlledCamera == null)
            {
                controlledCamera = GetComponent<Camera>();
            }

            // Seeding and then projecting here puts the camera in its serialized mode before the
            // first LateUpdate.
            InitializeFromTarget();
            ApplyProjection();
        }

        private void Update()
        {
            // With no keyboard the hotkeys are skipped; only one mode key is honoured per frame,
            // checked in the order 1, 2, 3.
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard == null)
            {
                return;
            }

            if (keyboard.digit1Key.wasPressedThisFrame)
            {
                SetMode(PerspectiveCameraTestMode.OrthographicBaseline);
            }
            else if (keyboard.digit2Key.wasPressedThisFrame)
            {
                SetMode(PerspectiveCameraTestMode.PerspectiveFixed);
            }
            else if (keyboard.digit3Key.wasPressedThisFrame)
            {
                SetMode(PerspectiveCameraTestMode.PerspectiveHeightAware);
            }

            if (keyboard.hKey.wasPressedThisFrame)
            {
                SetHeightAwarePitchEnabled(!enableHeightAwarePitch);
            }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update, so the follow sees this frame's target movement.
            UpdateRig(Time.deltaTime);
        }

        /// <summary>
        /// The flag only changes pitch in PerspectiveHeightAware mode; reapplying the projection
        /// refreshes the label at once.
        /// </summary>
        public void SetHeightAwarePitchEnabled(bool value)
        {
            enableHeightAwarePitch = value;
            ApplyProjection();
        }


        public void SetMode(PerspectiveCameraTestMode value)
        {
            mode = value;
            ApplyProjection();
        }

        /// <summary>
        /// Only the targets are set here; UpdateRig eases framingHeight and framingDistance toward
        /// them, and does not run at all while target is null.
        /// </summary>
        public void SetFramingOffset(float extraHeight, float extraDistance)
        {
            framingHeightTarget = extraHeight;
            framingDistanceTarget = extraDistance;
        }

        /// <summary>
        /// Moving previousTargetX by the same delta means that if the target is shifted equally
        /// this frame, the finite-difference velocity sees no jump.
        /// </summary>
        public void ShiftBy(Vector3 delta)
        {
            transform.position += delta;
            previousTargetX += delta.x;
        }

        /// <summary>
        /// The seeding runs at once; if followTarget is null it returns early and initialized stays
        /// false. SmoothDamp velocities and framing are not reset.
        /// </summary>
        public void SetTarget(Transform followTarget, PlayerMotor2D motor = null)
        {
            target = followTarget;
            playerMotor = motor;
            initialized = false;
            InitializeFromTarget();
        }

        /// <summary>
        /// Public so it can be driven with a custom delta; LateUpdate passes Time.deltaTime.
        /// </summary>
        public void UpdateRig(float deltaTime)
        {
            if (target == null)
            {
                return;
            }

            if (!initialized)
            {
                InitializeFromTarget();
            }

            // The floor keeps the division below and the SmoothDamp calls away from a zero delta,
            // for example when deltaTime is 0 while paused.
            var safeDelta = Mathf.Max(0.0001f, deltaTime);
            var targetXVelocity = playerMotor != null ? playerMotor.Body.linearVelocity.x : (target.position.x - previousTargetX) / safeDelta;
            previousTargetX = target.position.x;

            // There is a dead zone of 0.05: a velocity of 3 gives +2.2 (lookAheadX), while -0.02
            // gives 0.
            var desiredLookAhead = Mathf.Abs(targetXVelocity) > 0.05f ? Mathf.Sign(targetXVelocity) * lookAheadX : 0f;
            // The stored position.x includes last frame's look-ahead. It is removed before
            // smoothing and the new value is added after, so the look-ahead sits on top of the
            // follow instead of being chased by it.
            var previousLookAhead = smoothedLookAhead;
            smoothedLookAhead = Mathf.SmoothDamp(smoothedLookAhead, desiredLookAhead, ref lookAheadVelocity, lookAheadSmoothTime, float.PositiveInfinity, safeDelta);

            var pitchResponse = basePitch;
            var grounded = playerMotor != null && playerMotor.IsGrounded;
            // The timer resets on leaving the ground, and the reference floor only moves after
            // staying grounded for groundedSettleTime (0.08 s by default), so brief touches are
            // ignored.
            groundedTimer = grounded ? groundedTimer + safeDelta : 0f;
            if (grounded && groundedTimer >= groundedSettleTime)
            {
                stableGroundHeight = target.position.y;
            }

            // Example: basePitch 1 at 2 units above the floor gives 1 + 2 × 0.25 × 1.5 = 1.75;
            // falling 4 below gives -0.5. The result is then clamped to [-2.5, 4].
            if (mode == PerspectiveCameraTestMode.PerspectiveHeightAware && enableHeightAwarePitch && !grounded)
            {
                var jumpHeightDelta = target.position.y - stableGroundHeight;
                pitchResponse += jumpHeightDelta * jumpHeightInfluence * heightToPitchInfluence;
            }

            pitchResponse = Mathf.Clamp(pitchResponse, Mathf.Min(minPitch, maxPitch), Mathf.Max(minPitch, maxPitch));

            var position = transform.position;
            // Example: with a look-ahead of 2.2 the X smoothing tracks a base of position.x - 2.2
            // toward target X, then adds the fresh look-ahead back.
            position.x = Mathf.SmoothDamp(position.x - previousLookAhead, target.position.x + HorizontalOffsetExtra, ref horizontalVelocity, horizontalSmoothTime, float.PositiveInfinity, safeDelta) + smoothedLookAhead;

            var heightOffset = mode == PerspectiveCameraTestMode.OrthographicBaseline ? orthographicHeightOffset : baseHeightOffset;
            framingHeight = Mathf.SmoothDamp(framingHeight, framingHeightTarget, ref framingHeightVelocity, 0.8f, float.PositiveInfinity, safeDelta);
            framingDistance = Mathf.SmoothDamp(framingDistance, framingDistanceTarget, ref framingDistanceVelocity, 0.8f, float.PositiveInfinity, safeDelta);

            position.y = Mathf.SmoothDamp(position.y, target.position.y + heightOffset + framingHeight + HeightOffsetExtra, ref verticalVelocity, verticalSmoothTime, float.PositiveInfinity, safeDelta);
            // Z is set directly, not smoothed, in every mode. For example, target z 0 with
            // zDistance 15 and framingDistance 2 gives -17.
            position.z = target.position.z - zDistance - framingDistance;
            transform.position = position;

            // Orthographic mode eases the pitch to 0; SmoothDampAngle keeps easing correct across
            // angle wraparound.
            var desiredPitch = mode == PerspectiveCameraTestMode.OrthographicBaseline ? 0f : pitchResponse;
            currentPitch = Mathf.SmoothDampAngle(currentPitch, desiredPitch, ref pitchVelocity, pitchSmoothTime, float.PositiveInfinity, safeDelta);
            // Only pitch is applied; yaw and roll are reset to zero every frame.
            transform.rotation = Quaternion.Euler(currentPitch, 0f, 0f);

            // Running this every frame lets FieldOfViewOffset changes take effect at once; it also
            // rewrites the label text each frame.
            ApplyProjection();
        }

        /// <summary>
        /// Seeds the floor height, X history and pitch only; it leaves position, look-ahead,
        /// framing and SmoothDamp velocities untouched.
        /// </summary>
        private void InitializeFromTarget()
        {
            if (target == null)
            {
                return;
            }

            stableGroundHeight = target.position.y;
            previousTargetX = target.position.x;
            currentPitch = mode == PerspectiveCameraTestMode.OrthographicBaseline ? 0f : basePitch;
            groundedTimer = 0f;
            initialized = true;
        }

        private void ApplyProjection()
        {
            if (controlledCamera == null)
            {
                controlledCamera = GetComponent<Camera>();
            }

            if (controlledCamera == null)
            {
                return;
            }

            controlledCamera.orthographic = mode == PerspectiveCameraTestMode.OrthographicBaseline;
            controlledCamera.orthographicSize = orthographicSize;
            // Example: 32 + 70 = 102 is clamped to 90. orthographicSize is written in both modes,
            // but Unity only uses it when orthographic is true.
            controlledCamera.fieldOfView = Mathf.Clamp(fieldOfView + FieldOfViewOffset, 10f, 90f);

            if (modeLabel != null)
            {
                // The H suffix appears only in mode 3, the only mode where the toggle affects
                // pitch.
                modeLabel.text = GetModeLabel(mode) + (mode == PerspectiveCameraTestMode.PerspectiveHeightAware ? (enableHeightAwarePitch ? " / H: SIMPLE PITCH ON" : " / H: FIXED PITCH") : "");
            }
        }

        private static string GetModeLabel(PerspectiveCameraTestMode value)
        {
            // The default arm covers PerspectiveHeightAware and any other enum value.
            return value switch
            {
                PerspectiveCameraTestMode.OrthographicBaseline => "1  ORTHOGRAPHIC BASELINE",
                PerspectiveCameraTestMode.PerspectiveFixed => "2  PERSPECTIVE FIXED",
                _ => "3  PERSPECTIVE HEIGHT-AWARE"
            };
        }
    }
}
