/*
 * Turns player collisions with this object into gameplay responses. Each contact is classified as
 * a landing from above, a front hit from the side, or other. A grounded front hit costs momentum
 * and gives a rebound impulse. An airborne front hit requests a knockdown unless takeoff
 * protection covers this collider. While contact lasts, a solid obstacle pushes the player out of
 * overlap and stops grounded movement into it, while a pushable one is shoved by the player's move
 * intent. The motor is kept told whether this collider is in front across enter, stay and exit.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class Obstacle2D : MonoBehaviour
    {
        [Header("Collision Response")]
        [SerializeField]
        [Min(0f)]
        private float groundedMomentumLoss = 0.45f;

        [SerializeField]
        [Min(0f)]
        private float groundedReboundImpulse = 0.35f;

        [SerializeField]
        [Min(0f)]
        private float contactSeparationSkin = 0.015f;

        [SerializeField]
        [Min(0f)]
        private float airborneExtraMomentumLoss = 0.5f;

        /// <summary>
        /// Minimum absolute component of the flipped contact normal for a contact to count as a top
        /// (landing) or side (front) contact.
        /// </summary>
        [SerializeField, Range(0.5f, 1f)]
        private float frontFaceNormalThreshold = 0.65f;

        [SerializeField]
        private bool standableSurface = true;

        [SerializeField]
        private bool jumpableForValidation = true;

        [Header("Pushable")]
        [SerializeField]
        private bool pushable;

        [SerializeField]
        [Min(0.05f)]
        private float mass = 1f;

        [SerializeField]
        [Min(0f)]
        private float linearDamping = 1.5f;

        [SerializeField]
        [Min(0f)]
        private float pushMultiplier = 7f;

        private Rigidbody2D obstacleBody;

        public bool IsPushable => pushable;
        public bool IsStandableSurface => standableSurface;
        public bool IsJumpableForValidation => jumpableForValidation;
        public float Mass => mass;

        private void Awake() => ApplyBodyConfiguration();

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Collisions are ignored unless the collider's parents hold all three player
            // components.
            if (!TryGetPlayer(collision, out var motor, out var knockdown, out var momentum))
                return;
            var classification = Classify(collision, motor);
            if (
                classification == ContactClassification.Landing
                || classification == ContactClassification.Other
            )
                return;
            var obstacleCollider = GetComponent<Collider2D>();
            motor.RegisterObstacleFront(obstacleCollider);
            // With the defaults, a grounded front hit removes 0.45 through LoseMomentum and adds a
            // 0.35 impulse away from the obstacle. The airborne path instead passes 0.5 to the
            // knockdown as extra momentum loss.
            if (motor.IsGrounded)
            {
                momentum.LoseMomentum(groundedMomentumLoss);
                motor.Body.AddForce(
                    classification.SeparationDirection * groundedReboundImpulse,
                    ForceMode2D.Impulse
                );
                return;
            }
            if (!motor.IsTakeoffProtectedFrom(obstacleCollider))
                knockdown.TryKnockdown(
                    classification.SeparationDirection,
                    obstacleCollider,
                    airborneExtraMomentumLoss
                );
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            if (!TryGetPlayer(collision, out var motor, out var knockdown, out var momentum))
                return;
            var classification = Classify(collision, motor);
            var obstacleCollider = GetComponent<Collider2D>();
            // Equality compares only the kind, so a Front result that carries a direction still
            // equals Front here.
            if (classification != ContactClassification.Front)
            {
                motor.UnregisterObstacleFront(obstacleCollider);
                return;
            }
            motor.RegisterObstacleFront(obstacleCollider);
            if (!motor.IsGrounded && !motor.IsTakeoffProtectedFrom(obstacleCollider))
                knockdown.TryKnockdown(
                    classification.SeparationDirection,
                    obstacleCollider,
                    airborneExtraMomentumLoss
                );
            // For a solid obstacle, the player is first separated, then horizontal velocity is
            // zeroed if it points into the obstacle. For example, separation (-1, 0) and
            // velocity.x 3 give Sign 1 == -Sign(-1), so x is zeroed. Mathf.Sign(0) is 1, so a
            // stationary player on that side also gets x set to 0, which changes nothing.
            if (!pushable)
            {
                ResolvePlayerPenetration(
                    motor,
                    collision.collider,
                    classification.SeparationDirection
                );
                if (
                    motor.IsGrounded
                    && knockdown.HasControl
                    && Mathf.Sign(motor.Body.linearVelocity.x)
                        == -Mathf.Sign(classification.SeparationDirection.x)
                )
                    motor.Body.linearVelocity = new Vector2(0f, motor.Body.linearVelocity.y);
                return;
            }
            // Force is applied on every stay callback while the player is grounded; MoveIntent 0.5
            // × pushMultiplier 7 gives 3.5 along x. It is horizontal only, and its sign follows
            // the intent rather than the contact side.
            if (
                obstacleBody != null
                && motor.IsGrounded
                && Mathf.Abs(motor.MoveIntent) >= 0.01f
            )
                obstacleBody.AddForce(Vector2.right * (motor.MoveIntent * pushMultiplier));
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            // Exit needs only the motor, so the registration is removed even for colliders that
            // TryGetPlayer would reject.
            var motor = collision.collider.GetComponentInParent<PlayerMotor2D>();
            if (motor != null)
                motor.UnregisterObstacleFront(GetComponent<Collider2D>());
        }

        private void ResolvePlayerPenetration(
            PlayerMotor2D motor,
            Collider2D playerCollider,
            Vector2 separationDirection
        )
        {
            var obstacleCollider = GetComponent<Collider2D>();
            // Physics2D.Distance reports a negative distance when the colliders overlap. Distance
            // -0.04 moves the player 0.04 + 0.015 skin = 0.055 along the horizontal separation
            // direction, not along the distance normal. SyncTransforms makes later physics queries
            // see the new position.
            var penetration = Physics2D.Distance(playerCollider, obstacleCollider);
            if (!penetration.isOverlapped)
                return;
            var shortestSeparation = Mathf.Max(0f, -penetration.distance);
            motor.Body.position += separationDirection * (shortestSeparation + contactSeparationSkin);
            Physics2D.SyncTransforms();
        }

        private bool TryGetPlayer(
            Collision2D collision,
            out PlayerMotor2D motor,
            out PlayerKnockdownController knockdown,
            out SpeedMomentumController momentum
        )
        {
            motor = collision.collider.GetComponentInParent<PlayerMotor2D>();
            knockdown = collision.collider.GetComponentInParent<PlayerKnockdownController>();
            momentum = collision.collider.GetComponentInParent<SpeedMomentumController>();
            return motor != null && knockdown != null && momentum != null;
        }

        /// <summary>
        /// The first qualifying contact decides the result. A mostly upward outward normal with
        /// vertical velocity at most 0.5 is a landing. A mostly horizontal one is a front hit whose
        /// direction is the sign of the player's centre-of-mass x minus this transform's x, so a
        /// player at 3 and an obstacle at 5 give (-1, 0). Anything else returns Other.
        /// </summary>
        private ContactClassification Classify(Collision2D collision, PlayerMotor2D motor)
        {
            float verticalVelocity = motor.Body.linearVelocity.y;
            foreach (var contact in collision.contacts)
            {
                var outward = -contact.normal;
                if (outward.y >= frontFaceNormalThreshold && verticalVelocity <= 0.5f)
                    return ContactClassification.Landing;
                if (Mathf.Abs(outward.x) >= frontFaceNormalThreshold)
                {
                    float direction = Mathf.Sign(
                        motor.Body.worldCenterOfMass.x - transform.position.x
                    );
                    return new ContactClassification(new Vector2(direction, 0f));
                }
            }
            return ContactClassification.Other;
        }

        /// <summary>
        /// A non-pushable obstacle only has an existing body made static. A pushable one gets a
        /// dynamic body added if needed, with rotation frozen and continuous detection. This runs
        /// only in Awake, so changing pushable later leaves the body as it was.
        /// </summary>
        private void ApplyBodyConfiguration()
        {
            obstacleBody = GetComponent<Rigidbody2D>();
            if (!pushable)
            {
                if (obstacleBody != null)
                    obstacleBody.bodyType = RigidbodyType2D.Static;
                return;
            }
            if (obstacleBody == null)
                obstacleBody = gameObject.AddComponent<Rigidbody2D>();
            obstacleBody.bodyType = RigidbodyType2D.Dynamic;
            obstacleBody.mass = mass;
            obstacleBody.linearDamping = linearDamping;
            obstacleBody.freezeRotation = true;
            obstacleBody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }

        private readonly struct ContactClassification
        {
            private readonly ContactKind kind;
            public readonly Vector2 SeparationDirection;
            public static readonly ContactClassification Landing = new(ContactKind.Landing, Vector2.zero);
            public static readonly ContactClassification Other = new(ContactKind.Other, Vector2.zero);
            public static readonly ContactClassification Front = new(ContactKind.Front, Vector2.zero);

            public ContactClassification(Vector2 separation)
                : this(ContactKind.Front, separation) { }

            private ContactClassification(ContactKind value, Vector2 separation)
            {
                kind = value;
                SeparationDirection = separation;
            }

            public static bool operator ==(
                ContactClassification left,
                ContactClassification right
            ) => left.kind == right.kind;

            public static bool operator !=(
                ContactClassification left,
                ContactClassification right
            ) => left.kind != right.kind;

            public override bool Equals(object obj) =>
                obj is ContactClassification other && kind == other.kind;

            public override int GetHashCode() => (int)kind;
        }

        private enum ContactKind
        {
            Other,
            Front,
            Landing,
        }
    }
}
