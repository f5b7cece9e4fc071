using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// A surface that wakes up the first time the rabbit lands on it: its lamp
    /// rises, its grey sprites regain their colour and it plays a note. It
    /// stays lit for the rest of the run and may bring a bird into the flock.
    /// </summary>
    public sealed class StepLight2D : MonoBehaviour
    {
        /// <summary>
        /// These are pitch ratios within one octave. The note index walks through them, and each
        /// full pass moves up an octave.
        /// </summary>
        private static readonly float[] Scale = { 1f, 9f / 8f, 5f / 4f, 3f / 2f, 1.6667f };

        [SerializeField]
        private Light lamp;

        [SerializeField]
        [Min(0)]
        private float intensity = 2.2f;

        [SerializeField]
        private int note;

        [SerializeField]
        private SpriteRenderer[] bloom = new SpriteRenderer[0];

        [SerializeField]
        private bool birthBird;

        private Collider2D surface;
        public bool Lit => litAt >= 0f;
        private Color[] colors;
        /// <summary>
        /// A negative value means unlit. litAt is only set once, so lighting happens a single time
        /// per run.
        /// </summary>
        private float litAt = -1f;

        public void Configure(Light light, float lampIntensity, int noteIndex, SpriteRenderer[] grey, bool bird)
        {
            lamp = light;
            intensity = lampIntensity;
            note = noteIndex;
            bloom = grey;
            birthBird = bird;
            // Awake has already run for a step added in code; the new sprites and lamp start grey and dark.
            Awake();
        }

        private void Awake()
        {
            surface = GetComponent<Collider2D>();

            // Remember each sprite's colour, then start grey and dark until the
            // rabbit lands.
            colors = new Color[bloom.Length];
            for (int i = 0; i < bloom.Length; i++)
            {
                if (bloom[i] == null) continue;
                colors[i] = bloom[i].color;
                // This moves 72% of the way toward a blue-grey while keeping the sprite's own
                // alpha.
                Color grey = Color.Lerp(colors[i], new Color(0.42f, 0.44f, 0.52f, colors[i].a), 0.72f);
                bloom[i].color = grey;
            }

            if (lamp != null)
            {
                lamp.intensity = 0f;
                lamp.enabled = false;
            }
        }

        private void OnCollisionEnter2D(Collision2D c)
        {
            if (Lit || surface == null) return;

            // The rabbit's own collider, found by component, not by layer.
            if (c.collider.GetComponentInParent<PlayerMotor2D>() == null) return;

            // Only landing on top counts; touching it from the side or below does not.
            if (c.collider.bounds.min.y < surface.bounds.max.y - 0.25f) return;

            // This is set before the director check, so the step still lights without sound or
            // bird when no director exists.
            litAt = Time.time;

            OneShotDirector d = OneShotDirector.Instance;
            if (d == null) return;

            // Each octave doubles the pitch, capped at two octaves, so the top of
            // the stair stays in a recognisable range.
            int octave = note / Scale.Length;
            // For note 7, the scale index is 2 and the octave is 1, giving 1.25 × 2 × 0.5 = 1.25.
            // The final ×0.5 puts note 0 an octave below the base ratio.
            float pitch = Scale[note % Scale.Length] * Mathf.Pow(2f, Mathf.Min(octave, 2))
                        * 0.5f;
            // The clip name cycles over five chimes by note modulo 5, matching the five scale
            // entries.
            d.Rabbit.Play("chime_" + (note % 5), 0.28f, pitch);

            // A step that sings may bring a bird into the flock. FlockJoin counts it in the
            // flock's target, so the bird stays.
            if (birthBird && d.Flock != null) d.FlockJoin(
                transform.position + new Vector3(0f, 0.6f, 0f));
        }

        private void Update()
        {
            if (!Lit) return;

            // Over 0.8 seconds the lamp rises to full intensity, overshooting a
            // little on the way, and the sprites return from grey to their own
            // colours.
            float t = Mathf.Clamp01((Time.time - litAt) / 0.8f);
            if (lamp != null)
            {
                lamp.enabled = true;
                // At t = 0.5, SmoothStep gives 0.5 and the overshoot factor 1.3, so the lamp reads
                // 0.65 × intensity. It ends exactly at intensity when t = 1.
                lamp.intensity = intensity * Mathf.SmoothStep(0f, 1f, t) *
                                 (1f + 0.6f * (1f - t));
            }

            for (int i = 0; i < bloom.Length; i++)
                if (bloom[i] != null) bloom[i].color = Color.Lerp(bloom[i].color, colors[i], t);

            // Fully lit; nothing left to animate.
            if (t >= 1f) enabled = false;
        }
    }
}
