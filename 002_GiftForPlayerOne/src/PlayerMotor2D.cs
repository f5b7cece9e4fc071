/*
 * Drives a 2D runner's rigidbody on each physics step. Horizontal velocity is a move intent times
 * the SpeedMomentumController's current speed, and vertical motion comes from a jump tuned by
 * height and time to apex. Update only records input and the last grounded time. FixedUpdate ticks
 * momentum and sets gravity scale, then either damps motion while the PlayerKnockdownController
 * has taken control, or runs, jumps and applies a queued jump cut. Ground comes from collision
 * callbacks, and obstacle fronts registered from outside let a jump started against an obstacle
 * stay briefly protected from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne
{
    [RequireComponent(typeof(Rigidbody2D), typeof(SpeedMomentumController), typeof(PlayerKnockdownController))]
    public sealed class PlayerMotor2D : MonoBehaviour
    {
        [Header("Run")]
        [SerializeField] private bool autoRun = true;
        [SerializeField] private bool allowReverse = true;
        [SerializeField, Range(0f, 1f)] private float airControl = 0.65f;
        [SerializeField, Min(0.1f)] private float minimumJumpDesignSpeed = 4f;

        [Header("Jump")]
        [SerializeField, Min(0.1f)] private float jumpHeight = 2.8f;
        [SerializeField, Min(0.1f)] private float timeToApex = 0.55f;
        [SerializeField, Range(0f, 1f)] private float jumpCutMultiplier = 0.45f;
        [SerializeField, Min(1f)] private float fallGravityMultiplier = 1.4f;
        [SerializeField, Min(0f)] private float coyoteTime = 0.12f;
        [SerializeField, Min(0f)] private float jumpBufferTime = 0.12f;
        /// <summary>
        /// Seconds during which a jump started on the ground against a registered obstacle front
        /// stays protected from that obstacle; see IsTakeoffProtectedFrom.
        /// </summary>
        [SerializeField, Min(0f)] private float takeoffClearanceGrace = 0.25f;

        [Header("Knockdown Motion")]
        [SerializeField, Min(0f)] private float uncontrolledHorizontalDamping = 8f;

        private Rigidbody2D body;
        private SpeedMomentumController momentum;
        private PlayerKnockdownController knockdown;
        /// <summary>
        /// Sets, so a collider reported again by OnCollisionStay2D on every step is counted once;
        /// the player is grounded while at least one entry remains.
        /// </summary>
        private readonly HashSet<Collider2D> groundContacts = new HashSet<Collider2D>();
        private readonly HashSet<Collider2D> obstacleFrontContacts = new HashSet<Collider2D>();
        private IPlayerInputSource input;
        private float moveIntent;
        /// <summary>
        /// Both start at negative infinity, so neither coyote time nor the jump buffer can pass
        /// before the first real ground contact or press.
        /// </summary>
        private float lastGroundedTime = float.NegativeInfinity;
        private float jumpQueuedUntil = float.NegativeInfinity;
        private Collider2D takeoffSource;
        private float takeoffGraceRemaining;
        private bool activeJump;
        /// <summary>
        /// The part of the upward speed still owed to the launch, decayed by CalculatedGravity each
        /// step; the jump cut takes a share of this, not of the whole vertical speed.
        /// </summary>
        private float activeJumpVelocityReference;
        private bool jumpReleaseQueued;

        public float AutoRunWeight { get; set; } = 1f;
        public bool IsGrounded => groundContacts.Count > 0;
        public Object AutoRunOwner { get; set; }
        public float MoveIntent => moveIntent;
        public float JumpHeight => jumpHeight;
        public float TimeToApex => timeToApex;
        public float JumpCutMultiplier => jumpCutMultiplier;
        public float FallGravityMultiplier => fallGravityMultiplier;
        public float AirControl => airControl;
        public float MinimumJumpDesignSpeed => minimumJumpDesignSpeed;
        /// <summary>
        /// With the defaults 2.8 and 0.55, launch is 5.6 / 0.55 ≈ 10.18 units/s and gravity is 5.6
        /// / 0.3025 ≈ 18.51 units/s², the pair that peaks at jumpHeight after timeToApex seconds.
        /// </summary>
        public float LaunchVelocity => 2f * jumpHeight / timeToApex;
        public float CalculatedGravity => 2f * jumpHeight / (timeToApex * timeToApex);
        /// <summary>
        /// Falls back to GetComponent, so callers reading it before Awake still get the rigidbody.
        /// </summary>
        public Rigidbody2D Body => body != null ? body : GetComponent<Rigidbody2D>();

        private void Awake()
        {
            body = GetComponent<Rigidbody2D>();
            momentum = GetComponent<SpeedMomentumController>();
            knockdown = GetComponent<PlayerKnockdownController>();
            input = GetComponent<IPlayerInputSource>();
            ApplyPhysicsConfiguration();
        }

        private void Update()
        {
            // A press opens a buffer of jumpBufferTime seconds and drops any older release, so a
            // release only pairs with the latest press.
            if (input != null && input.ConsumeJumpPressed())
            {
                jumpQueuedUntil = Time.time + jumpBufferTime;
                jumpReleaseQueued = false;
            }
            // Read after the press, so a press and release in the same frame leave the release
            // queued and give a short hop.
            if (input != null && input.ConsumeJumpReleased()) jumpReleaseQueued = true;
            if (IsGrounded) lastGroundedTime = Time.time;
        }

        private void FixedUpdate()
        {
            UpdateTakeoffGrace();
            // Momentum is ticked before the velocity is built, so this step uses the updated
            // speed.
            momentum.Tick(Time.fixedDeltaTime);
            ApplyGravityForCurrentState();

            if (!knockdown.HasControl)
            {
                // The existing knockdown motor owns motion continuously. Only damp
                // the carried horizontal speed while preserving its vertical KO lift.
                activeJump = false;
                activeJumpVelocityReference = 0f;
                jumpReleaseQueued = false;
                float dampedSpeed = Mathf.MoveTowards(body.linearVelocity.x, 0f, uncontrolledHorizontalDamping * Time.fixedDeltaTime);
                body.linearVelocity = new Vector2(dampedSpeed, body.linearVelocity.y);
                return;
            }

            if (activeJump)
            {
                // Example: launch ≈10.18 and gravity ≈18.51 over a 0.02 s step leave ≈9.81; the
                // jump ends once this reaches zero or the body stops rising.
                activeJumpVelocityReference = Mathf.Max(0f,
                    activeJumpVelocityReference - CalculatedGravity * Time.fixedDeltaTime);
                if (body.linearVelocity.y <= 0f || activeJumpVelocityReference <= 0f)
                {
                    activeJump = false;
                    activeJumpVelocityReference = 0f;
                }
            }

            float rawInput = input != null ? input.Move : 0f;
            // Any real input gives full speed in its sign. With no input, auto-run uses
            // AutoRunWeight clamped to 0..1, so a weight of 0.5 runs at half speed and a negative
            // weight stops the player rather than reversing.
            moveIntent = Mathf.Abs(rawInput) > 0.01f ? Mathf.Sign(rawInput) : autoRun ? Mathf.Clamp01(AutoRunWeight) : 0f;
            // Without reverse, a leftward intent becomes zero rather than a backward run.
            if (!allowReverse) moveIntent = Mathf.Max(0f, moveIntent);
            float controlMultiplier = IsGrounded ? 1f : airControl;
            body.linearVelocity = new Vector2(moveIntent * momentum.CurrentSpeed * controlMultiplier, body.linearVelocity.y);

            // Fires while a press is still buffered and the player was grounded within coyoteTime,
            // so a press just before landing or just after leaving an edge both jump.
            if (Time.time <= jumpQueuedUntil && Time.time - lastGroundedTime <= coyoteTime)
            {
                // Only the first non-null registered front becomes the takeoff source; when
                // several are registered, HashSet order picks it.
                if (IsGrounded && obstacleFrontContacts.Count > 0)
                {
                    foreach (Collider2D contact in obstacleFrontContacts)
                    {
                        if (contact == null) continue;
                        takeoffSource = contact;
                        takeoffGraceRemaining = takeoffClearanceGrace;
                        break;
                    }
                }
                body.linearVelocity = new Vector2(body.linearVelocity.x, LaunchVelocity);
                // Resets gravity to the base scale at once, so a fall multiplier set earlier in
                // this step cannot shorten the new jump.
                body.gravityScale = BaseGravityScale;
                activeJump = true;
                activeJumpVelocityReference = LaunchVelocity;
                jumpQueuedUntil = float.NegativeInfinity;
                // Clearing contacts and the last grounded time stops the buffered press, or a new
                // one within coyote time, firing again before she is back on the ground.
                groundContacts.Clear();
                lastGroundedTime = float.NegativeInfinity;
            }
            // Runs after a launch in the same step, so a release queued before the jump fired cuts
            // it at once.
            ApplyQueuedJumpCut();
        }

        private void OnCollisionEnter2D(Collision2D collision) => UpdateGroundContact(collision);
        private void OnCollisionStay2D(Collision2D collision) => UpdateGroundContact(collision);
        private void OnCollisionExit2D(Collision2D collision) => groundContacts.Remove(collision.collider);

        internal void RegisterObstacleFront(Collider2D obstacle)
        {
            if (obstacle != null) obstacleFrontContacts.Add(obstacle);
        }

        internal void UnregisterObstacleFront(Collider2D obstacle)
        {
            if (obstacle == null) return;
            obstacleFrontContacts.Remove(obstacle);
            // Leaving the obstacle ends its protection at once.
            if (takeoffSource == obstacle) ClearTakeoffGrace();
        }

        internal bool IsTakeoffProtectedFrom(Collider2D obstacle)
        {
            // Protection holds only for the takeoff source, while the grace timer runs and the
            // body is still rising.
            return obstacle != null && obstacle == takeoffSource &&
                   takeoffGraceRemaining > 0f && body.linearVelocity.y > 0f;
        }

        private void UpdateTakeoffGrace()
        {
            if (takeoffSource == null) return;
            takeoffGraceRemaining = Mathf.Max(0f, takeoffGraceRemaining - Time.fixedDeltaTime);
            // Grace ends on timeout, on the first step that is not rising, or when the source is
            // no longer registered in front.
            if (takeoffGraceRemaining <= 0f || body.linearVelocity.y <= 0f ||
                !obstacleFrontContacts.Contains(takeoffSource))
                ClearTakeoffGrace();
        }

        private void ClearTakeoffGrace()
        {
            takeoffSource = null;
            takeoffGraceRemaining = 0f;
        }

        /// <summary>
        /// Scales project gravity up to CalculatedGravity; for example, ≈18.51 over 9.81 gives
        /// ≈1.89.
        /// </summary>
        private float BaseGravityScale => CalculatedGravity / Mathf.Abs(Physics2D.gravity.y);

        private void ApplyGravityForCurrentState()
        {
            // The heavier fall applies only under player control, so a knockdown falls at base
            // gravity.
            float fallMultiplier = knockdown.HasControl && body.linearVelocity.y < 0f ? fallGravityMultiplier : 1f;
            body.gravityScale = BaseGravityScale * fallMultiplier;
        }

        private void ApplyQueuedJumpCut()
        {
            if (!jumpReleaseQueued) return;
            if (activeJump && body.linearVelocity.y > 0f)
            {
                // Cut only the remaining launch component while preserving
                // all other vertical velocity.
                float reduction = activeJumpVelocityReference - activeJumpVelocityReference * jumpCutMultiplier;
                float cutVelocity = body.linearVelocity.y - reduction;
                body.linearVelocity = new Vector2(body.linearVelocity.x, cutVelocity);
                activeJump = false;
                activeJumpVelocityReference = 0f;
                jumpReleaseQueued = false;
            }
            else if (Time.time > jumpQueuedUntil)
            {
                jumpReleaseQueued = false;
            }
        }

        private void UpdateGroundContact(Collision2D collision)
        {
            // Only GroundSurface2D colliders and obstacles that report themselves standable can
            // count as ground.
            bool floor = collision.collider.GetComponent<GroundSurface2D>() != null;
            Obstacle2D obstacle = collision.collider.GetComponent<Obstacle2D>();
            if (!floor && (obstacle == null || !obstacle.IsStandableSurface)) return;
            foreach (ContactPoint2D contact in collision.contacts)
            {
                // Only a contact whose normal points well upward marks the collider as ground, so
                // walls and ceilings are ignored.
                if (contact.normal.y > 0.45f)
                {
                    groundContacts.Add(collision.collider);
                    // Touching ground while still rising, as on the launch step, keeps the jump
                    // active.
                    if (body.linearVelocity.y <= 0f)
                    {
                        activeJump = false;
                        activeJumpVelocityReference = 0f;
                    }
                    return;
                }
            }
        }

        private void ApplyPhysicsConfiguration()
        {
            if (body == null) body = GetComponent<Rigidbody2D>();
            // Rotation is frozen so that contacts never tip the body over.
            body.freezeRotation = true;
            body.gravityScale = BaseGravityScale;
        }

        private void OnValidate()
        {
            // Enforces the attribute minimums in code and reapplies the gravity scale, so
            // inspector edits take effect at once.
            jumpHeight = Mathf.Max(0.1f, jumpHeight);
            timeToApex = Mathf.Max(0.1f, timeToApex);
            jumpCutMultiplier = Mathf.Clamp01(jumpCutMultiplier);
            fallGravityMultiplier = Mathf.Max(1f, fallGravityMultiplier);
            if (body == null) body = GetComponent<Rigidbody2D>();
            if (body != null) ApplyPhysicsConfiguration();
        }
    }
}
