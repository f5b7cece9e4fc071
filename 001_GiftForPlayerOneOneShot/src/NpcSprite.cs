namespace GiftForPlayerOne.OneShot
{
    using UnityEngine;

    /// <summary>
    /// Pixel-art animation and facing for a figure kept as a (flat) capsule.
    ///
    /// Configure takes at least six frames: frames 0 and 1 alternate while standing,
    /// frames 2-5 are the walk cycle.  Left is the sheet mirrored.
    ///
    /// Animation follows the parent's actual movement: moving plays the walk cycle
    /// faster with the ground speed; standing alternates the two idle frames.
    /// Facing turns to the way the figure walks and stays at rest.  The sprite is
    /// kept upright.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class NpcSprite : MonoBehaviour
    {
        public Sprite[] Frames { get { return frames; } }

        [SerializeField] private Sprite[] frames;
        [SerializeField] private float phase;
        private SpriteRenderer sr;
        private Vector3 last;
        private float speed;
        private float facing = 1f;

        public void Configure(Sprite[] sheet, float startPhase)
        {
            frames = sheet;
            phase = startPhase;
            // AddComponent has already run Awake with phase 0; face as Awake would for this phase.
            facing = Mathf.Repeat(phase, 2f) < 1f ? 1f : -1f;
            sr = GetComponent<SpriteRenderer>();
            if (frames != null && frames.Length > 0)
            {
                sr.sprite = frames[0];
            }
        }

        private void Awake()
        {
            sr = GetComponent<SpriteRenderer>();
            // Tracks the parent because the capsule is what moves; the child only follows it.
            last = transform.parent != null ? transform.parent.position : transform.position;
            // Odd whole parts of phase start facing left, so a crowd does not all face the same
            // way.
            facing = Mathf.Repeat(phase, 2f) < 1f ? 1f : -1f;
        }

        private void LateUpdate()
        {
            if (frames == null || frames.Length < 6)
            {
                return;
            }
            // Floored so a zero-length frame does not divide by zero.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            Vector3 now = transform.parent != null ? transform.parent.position : transform.position;
            float dx = (now.x - last.x) / dt;
            float dz = (now.z - last.z) / dt;
            last = now;
            // Frame-rate independent smoothing with a time constant of about 1/8 s, which stops
            // single-frame jitter from triggering the walk.
            speed = Mathf.Lerp(speed, Mathf.Sqrt(dx * dx + dz * dz), 1f - Mathf.Exp(-dt * 8f));
            // Facing changes only above 0.2 units per second sideways, so it holds while standing
            // still.
            if (Mathf.Abs(dx) > 0.2f)
            {
                facing = Mathf.Sign(dx);
            }

            int idx;
            if (speed > 0.35f)
            {
                // At 2 units per second the walk advances 7.2 frames per second; phase carries
                // across the switch between idle and walk.
                phase += dt * (4f + speed * 1.6f);
                idx = 2 + (int)phase % 4; // walk cycle: 2 .. 5
            }
            else
            {
                // Idle: frames 0 and 1.
                phase += dt * 1.3f;
                idx = (int)phase % 2;
            }
            sr.sprite = frames[idx];
            sr.flipX = facing < 0f;
            // Cancels any rotation of the capsule so the sprite stays upright.
            transform.rotation = Quaternion.identity;
        }
    }
}
