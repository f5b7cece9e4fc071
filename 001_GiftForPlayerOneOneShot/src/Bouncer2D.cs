using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// A chubby spring: launches the rabbit straight back up when he lands
    /// on top and squashes on impact.
    /// </summary>
    public sealed class Bouncer2D : MonoBehaviour
    {
        [SerializeField] private float bounce = 13f;
        [SerializeField] private Transform visual;
        private float squash;
        private Vector3 baseScale;
        private Collider2D surface;

        public int Bounces { get; private set; }

        // Awake has already run for a pad added in code, so it takes the new visual's scale again.
        public void Configure(float velocity, Transform view) { bounce = velocity; visual = view; Awake(); }

        /// <summary>Plays the squash without launching anything.</summary>
        public void Kick() { squash = 0.35f; }

        private void Awake()
        {
            if (visual == null) visual = transform;
            baseScale = visual.localScale;
            surface = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Stay catches a player who was already touching when the pad came ready again.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D c) { TryBounce(c.collider); }
        private void OnCollisionStay2D(Collision2D c) { TryBounce(c.collider); }

        private void TryBounce(Collider2D other)
        {
            PlayerMotor2D player = other.GetComponentInParent<PlayerMotor2D>();
            // While squash is above 0.2 the pad ignores contact. At a decay of 1.5 per second,
            // 0.35 falls to 0.2 in 0.1 s, so one landing cannot fire twice.
            if (player == null || squash > 0.2f) return;
            // Only when landing on the top of the block.
            float top = surface != null ? surface.bounds.max.y : transform.position.y;
            // The player's feet must be within 0.2 of the pad top and the player not rising faster
            // than 0.5. Side hits and jumps upward through the pad don't launch.
            if (other.bounds.min.y < top - 0.2f || player.Body.linearVelocity.y > 0.5f) return;
            // Vertical speed is replaced, not added, so every bounce reaches the same height and
            // horizontal speed is kept.
            player.Body.linearVelocity = new Vector2(player.Body.linearVelocity.x, bounce);
            squash = 0.35f;
            Bounces++;
            player.GetComponent<RabbitSprite>()?.Play("boing", 0.6f, Random.Range(0.9f, 1.15f));
            player.GetComponent<RabbitSprite>()?.HoldPose("wide", 0.45f);
        }

        private void Update()
        {
            squash = Mathf.MoveTowards(squash, 0f, Time.deltaTime * 1.5f);
            // A damped wobble: sin(squash×20) scaled by squash fades as squash reaches 0.
            float w = Mathf.Sin(squash * 20f) * squash;
            // Width swells by 0.4 of the height change, so the squash roughly keeps volume.
            visual.localScale = new Vector3(baseScale.x * (1f + w * 0.4f), baseScale.y * (1f - w), baseScale.z);
        }
    }
}
