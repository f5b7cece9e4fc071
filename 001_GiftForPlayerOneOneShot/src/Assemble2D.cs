/*
 * Scatters every child of this object to a seeded random spot above and around its home, tilted
 * and dimmed to a quarter of its alpha. The pieces bob there until the player enters a box around
 * the object, then ease back into place over a set time. Awake records the home poses and applies
 * the scatter. Update first finds the player, then either waits or animates, and turns itself off
 * once done. The start time doubles as the state: negative means waiting, otherwise it is the
 * animation clock.
 */
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Loose pieces that bob near scattered start spots until the player
    /// comes near, then glaze together into the shape they belong to.
    /// Children fly home on an overshooting ease while rotating back and
    /// fading in.
    /// </summary>
    public sealed class Assemble2D : MonoBehaviour
    {
        [SerializeField, Min(1f)] private float reach = 9f;
        [SerializeField, Min(0.1f)] private float seconds = 0.8f;
        [SerializeField] private float scatter = 4f;

        /// <summary>
        /// Negative until the trigger fires; after that, the time the assembly began, read by both
        /// Update and Assembled.
        /// </summary>
        private float startedAt = -1f;
        private Transform[] parts;
        private Vector3[] home;
        private Vector3[] from;
        private Quaternion[] homeRot;
        private Quaternion[] fromRot;
        private SpriteRenderer[] srs;
        private float[] alpha;
        private Transform player;

        /// <summary>
        /// True only once the full duration has passed since the trigger, not while the pieces are
        /// still moving.
        /// </summary>
        public bool Assembled => startedAt >= 0f && Time.time - startedAt > seconds;

        public void Configure(float near, float duration, float spread)
        {
            reach = near;
            seconds = duration;
            scatter = spread;
        }

        private void Awake()
        {
            int n = transform.childCount;
            parts = new Transform[n];
            home = new Vector3[n];
            from = new Vector3[n];
            homeRot = new Quaternion[n];
            fromRot = new Quaternion[n];
            srs = new SpriteRenderer[n];
            alpha = new float[n];
            // Seeded from the object's position, so the same placement scatters the same way on
            // every run.
            var rng = new System.Random(Mathf.RoundToInt(transform.position.x * 13f + transform.position.y * 7f));
            for (int i = 0; i < n; i++)
            {
                Transform child = transform.GetChild(i);
                parts[i] = child;
                home[i] = child.localPosition;
                homeRot[i] = child.localRotation;
                float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
                // The start always sits at least one unit above home: with scatter 4 and an angle
                // of 90 degrees the offset is (0, 4.2, z), with z between 0 and 2.
                from[i] = home[i] + new Vector3(Mathf.Cos(ang) * scatter, Mathf.Abs(Mathf.Sin(ang)) * scatter * 0.8f + 1f, (float)rng.NextDouble() * 2f);
                // Tilted by up to 80 degrees either way from the home rotation.
                fromRot[i] = homeRot[i] * Quaternion.Euler(0f, 0f, ((float)rng.NextDouble() - 0.5f) * 160f);
                srs[i] = child.GetComponent<SpriteRenderer>();
                alpha[i] = srs[i] != null ? srs[i].color.a : 1f;
                child.localPosition = from[i];
                child.localRotation = fromRot[i];
                if (srs[i] != null) srs[i].color = new Color(srs[i].color.r, srs[i].color.g, srs[i].color.b, alpha[i] * 0.25f);
            }
        }

        private void Update()
        {
            if (player == null)
            {
                PlayerMotor2D motor = FindAnyObjectByType<PlayerMotor2D>();
                if (motor == null) return;
                player = motor.transform;
            }
            if (startedAt < 0f)
            {
                // Waiting pieces bob 0.15 units around their start, each with a phase set by its
                // index.
                for (int i = 0; i < parts.Length; i++) parts[i].localPosition = from[i] + new Vector3(0f, Mathf.Sin(Time.time * 1.3f + i) * 0.15f, 0f);
                Vector3 d = player.position - transform.position;
                // Trigger box for reach 9: within 9 units sideways, and from 9 units below to 5.4
                // units above the object.
                if (Mathf.Abs(d.x) < reach && d.y > -reach && d.y < reach * 0.6f)
                {
                    startedAt = Time.time;
                    OneShotDirector.Instance?.Rabbit.Play("whoosh", 0.2f, Random.Range(1.1f, 1.4f));
                }
            }
            else
            {
                float k = Mathf.Clamp01((Time.time - startedAt) / seconds);
                // Cubic ease that runs from 0 at k = 0 to 1 at k = 1 and overshoots on the way: at
                // k = 0.8 it gives about 1.03, so the pieces pass home slightly and settle back.
                float e = 1f + 2.2f * Mathf.Pow(k - 1f, 3f) + 1.2f * Mathf.Pow(k - 1f, 2f);
                for (int i = 0; i < parts.Length; i++)
                {
                    // LerpUnclamped keeps the overshoot, while rotation and fade stay linear in k.
                    parts[i].localPosition = Vector3.LerpUnclamped(from[i], home[i], e);
                    parts[i].localRotation = Quaternion.Slerp(fromRot[i], homeRot[i], k);
                    if (srs[i] != null) srs[i].color = new Color(srs[i].color.r, srs[i].color.g, srs[i].color.b, Mathf.Lerp(alpha[i] * 0.25f, alpha[i], k));
                }
                if (k >= 1f)
                {
                    OneShotDirector.Instance?.Rabbit.Play("sparkle", 0.15f, Random.Range(1f, 1.3f));
                    // Disabling stops Update and leaves the pieces at their home poses.
                    enabled = false;
                }
            }
        }
    }
}
