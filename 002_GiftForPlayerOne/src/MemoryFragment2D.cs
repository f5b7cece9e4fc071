using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// A quiet waypoint to a remembered app. The fragment is simply there — it does not collect,
    /// count, glow toward, or compete for the scene's attention. Touching it once flares the
    /// surface once and lets it settle at a constant, futureless ambient brightness; revealed
    /// stand-ins appear beside it as ignorable plants. No particles, sparks, score, or ticking
    /// check — presence change alone is the entire signal.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class MemoryFragment2D : MonoBehaviour
    {
        /// <summary>
        /// touchedAt starts at −1, and Time.time is never negative, so any touch makes this true.
        /// </summary>
        public bool Touched => touchedAt >= 0f;

        /// <summary>Fired on the frame a fragment is first touched, for the scene's disc counter.</summary>
        public static event System.Action<MemoryFragment2D> AnyTouched;

        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            // Clears subscribers on domain reload, so handlers from a previous play session are
            // never invoked.
            AnyTouched = null;
        }

        [SerializeField] private Renderer[] renderers;
        [SerializeField] private GameObject[] revealOnTouch;
        [SerializeField] private Color litColor = new Color(1f, 0.95f, 0.8f);
        [SerializeField, Min(0.05f)] private float flareTime = 0.9f;
        [SerializeField, Min(1f)] private float flareScale = 1.35f;
        [SerializeField, Range(0f, 1f)] private float settledGlow = 0.45f;

        private MaterialPropertyBlock block;
        private Color[] baseColors;
        private Vector3 baseScale;
        private float touchedAt = -1f;

        private void Reset()
        {
            // Runs only when the component is added or reset in the editor; the trigger is what
            // makes OnTriggerEnter2D fire.
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void Awake()
        {
            block = new MaterialPropertyBlock();
            baseScale = transform.localScale;
            if (renderers == null || renderers.Length == 0)
            {
                // With no renderers assigned, every child renderer is used, and that list is fixed
                // from here on.
                renderers = GetComponentsInChildren<Renderer>();
            }

            baseColors = new Color[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                Material material = renderers[i].sharedMaterial;
                // Materials without _BaseColor fall back to white as the colour the lerp starts
                // from.
                baseColors[i] = material != null && material.HasProperty(BaseColor)
                    ? material.GetColor(BaseColor)
                    : Color.white;
            }

            if (revealOnTouch != null)
            {
                foreach (GameObject plant in revealOnTouch)
                {
                    if (plant != null)
                    {
                        // Plants start hidden, whatever their saved active state, and only the
                        // first touch shows them.
                        plant.SetActive(false);
                    }
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only the player's body counts, and only the first touch; later entries change
            // nothing.
            if (Touched || other.GetComponentInParent<PlayerMotor2D>() == null)
            {
                return;
            }

            touchedAt = Time.time;
            AnyTouched?.Invoke(this);
            if (revealOnTouch != null)
            {
                foreach (GameObject plant in revealOnTouch)
                {
                    if (plant != null)
                    {
                        plant.SetActive(true);
                    }
                }
            }
        }

        private void Update()
        {
            if (!Touched)
            {
                return;
            }

            // Phase goes from 0 to 1 over flareTime, starting at the touch. The scale goes from
            // flareScale down to a resting 1.08×.
            float phase = Mathf.Clamp01((Time.time - touchedAt) / flareTime);
            // Glow falls from full litColor to settledGlow, and stays there because the component
            // then disables itself.
            float glow = Mathf.Lerp(1f, settledGlow, phase);
            transform.localScale = baseScale * Mathf.Lerp(flareScale, 1.08f, phase);
            for (int i = 0; i < renderers.Length; i++)
            {
                // A property block changes the colour per renderer without creating material
                // instances.
                renderers[i].GetPropertyBlock(block);
                block.SetColor(BaseColor, Color.Lerp(baseColors[i], litColor, glow));
                renderers[i].SetPropertyBlock(block);
            }

            if (phase >= 1f)
            {
                enabled = false;
            }
        }
    }
}
