namespace GiftForPlayerOne.OneShot
{
    using UnityEngine;

    /// <summary>
    /// A local mood light: drives the intensity of the attached light by mode.
    ///
    /// Night     — brightens as the scene darkens, never fully off.
    /// Day       — shines with the sun, off at night.
    /// Always    — never turns itself off.
    /// Rise      — switches on by the player's height.
    /// Follow    — follows the player at an offset, brighter at night.
    ///
    /// A light at (near) zero intensity is disabled.
    /// </summary>
    [RequireComponent(typeof(Light))]
    public sealed class MoodLight : MonoBehaviour
    {
        /// <summary>
        /// Declaration order sets the serialized integer of each mode, so inserting a mode in the
        /// middle shifts what existing scenes store.
        /// </summary>
        public enum Mode
        {
            Night,
            Day,
            Always,
            Rise,
            Follow
        }

        [SerializeField] private Mode mode;
        [SerializeField, Min(0f)] private float intensity = 2f;
        [Range(0f, 1f), SerializeField] private float flicker;
        [Tooltip("Rise: player height where the light starts and where it is full."),
         SerializeField] private float riseFrom = -130f;
        [Tooltip("Rise: player height where the light starts and where it is full."),
         SerializeField] private float riseTo;
        [Tooltip("Follow: offset from the player."),
         SerializeField] private Vector3 offset = new Vector3(0f, 1.6f, -1.2f);

        private Light lamp;
        private float current;
        private float seed;
        private static Transform player;

        public Mode Kind
        {
            get { return mode; }
        }

        /// <summary>Target intensity this frame (0..intensity).</summary>
        public float Target { get; private set; }

        /// <summary>
        /// Runs before scene load each play session, so a Transform cached from a previous session
        /// is dropped even when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            player = null;
        }

        /// <summary>
        /// Build-time configuration. <paramref name="from"/> and <paramref name="to"/>
        /// set the player-height range over which a Rise light goes from off to full
        /// strength.
        /// </summary>
        public void Configure(Mode m, float baseIntensity, float flick = 0f, float from = -130f, float to = 0f)
        {
            mode = m;
            intensity = baseIntensity;
            flicker = flick;
            riseFrom = from;
            riseTo = to;
            if (lamp == null)
            {
                lamp = GetComponent<Light>();
            }
            // Gives an immediate visible level before the first LateUpdate; Always starts at full
            // strength, every other mode at half.
            lamp.intensity = m == Mode.Always ? baseIntensity : baseIntensity * 0.5f;
        }

        public void SetOffset(Vector3 o)
        {
            offset = o;
        }

        private void Awake()
        {
            lamp = GetComponent<Light>();
            // A per-light offset into the Perlin field, so lights with the same flicker do not
            // pulse in step.
            seed = Random.value * 10f;
            current = 0f;
            // Starts dark; LateUpdate ramps current up from zero, so lights fade in rather than
            // pop on.
            lamp.intensity = 0f;
        }

        private void LateUpdate()
        {
            // The player reference is static and shared by every MoodLight; the first light to
            // find a PlayerMotor2D fills it for all of them.
            if (player == null)
            {
                PlayerMotor2D m = FindAnyObjectByType<PlayerMotor2D>();
                if (m != null)
                {
                    player = m.transform;
                }
            }
            float target;
            switch (mode)
            {
                case Mode.Night:
                    // Never below 12% of intensity: with Darkness 0 the target is 0.12, with
                    // Darkness 1 it is 1.
                    target = 0.12f + 0.88f * SceneLight2D.Darkness;
                    break;

                case Mode.Day:
                    target = SceneLight2D.SunStrength * (1f - SceneLight2D.Darkness);
                    break;

                case Mode.Rise:
                    // Below riseFrom gives 0, above riseTo gives 1; with the defaults -130 and 0,
                    // a player at y = -65 gets SmoothStep(0.5) = 0.5.
                    target = player != null
                        ? Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(riseFrom, riseTo, player.position.y))
                        : 0f;
                    break;

                case Mode.Follow:
                    if (player != null)
                    {
                        transform.position = player.position + offset;
                    }
                    // Floor of 35% in full daylight, reaching 100% at full darkness.
                    target = 0.35f + 0.65f * SceneLight2D.Darkness;
                    break;

                default:
                    target = 1f;
                    break;
            }
            Target = intensity * target;
            // The ramp speed scales with intensity and never drops below 0.75 per second, so even
            // a dim light reaches its target within about a second or two.
            current = Mathf.MoveTowards(current, Target, Time.deltaTime * Mathf.Max(0.5f, intensity) * 1.5f);

            // Flicker only ever dims: with flicker 0.4 the factor ranges from about 0.6 to 1.
            float flick = flicker > 0f ? 1f - flicker * Mathf.PerlinNoise(seed, Time.time * 7f) : 1f;
            lamp.intensity = current * flick;
            // A light at zero intensity contributes nothing, so it is switched off.
            lamp.enabled = lamp.intensity > 0.01f;
        }
    }
}
