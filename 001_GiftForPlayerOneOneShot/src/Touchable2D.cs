using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Something in the room that answers the player: it wobbles, hops away, flies off,
    /// flares, or pops in as she comes near.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class Touchable2D : MonoBehaviour
    {
        public enum Reaction { Wobble, Hop, FlyAway, Appear, Flare }

        [SerializeField] private Reaction reaction;
        [SerializeField] private string sound;
        [SerializeField, Range(0f, 1f)] private float volume = 0.5f;
        [SerializeField] private Transform visual;
        [SerializeField, Min(0f), Tooltip("Appear only: how close the player must come (world units) before it pops in.")]
        private float appearDistance = 6f;
        [SerializeField, Tooltip("FlyAway only: becomes this sprite as it takes off (a sheet of paper folding into a paper bird).")]
        private Sprite becomeSprite;
        [SerializeField] private bool repeat = true;

        private Vector3 basePos, baseScale;
        private Quaternion baseRot;
        private float t = -1f, dir = 1f;
        private Vector3 flyVelocity;
        private bool done;
        private Transform player;
        private SpriteRenderer sr;
        private Color baseColor;

        public Reaction Mode => reaction;

        public void SetBecome(Sprite sprite)
        {
            becomeSprite = sprite;
        }

        /// <summary>Configures the fixture from code.
        /// <paramref name="appearAt"/> is the distance, in world units, at which an Appear pops in.</summary>
        public void Configure(Reaction mode, Transform view, string clip = null, float vol = 0.5f, bool again = true, float appearAt = 6f)
        {
            reaction = mode;
            visual = view;
            sound = clip;
            volume = vol;
            repeat = again;
            appearDistance = appearAt;
            GetComponent<Collider2D>().isTrigger = true;
            // Awake has already run for a fixture added in code; the new visual's rest pose is taken again.
            Awake();
        }

        void Reset() => GetComponent<Collider2D>().isTrigger = true;

        void Awake()
        {
            if (visual == null) visual = transform;
            basePos = visual.localPosition;
            baseScale = visual.localScale;
            baseRot = visual.localRotation;
            sr = visual.GetComponentInChildren<SpriteRenderer>();
            if (sr != null) baseColor = sr.color;
            // Appear fixtures start unseen (but keep their base scale for when they pop in).
            if (reaction == Reaction.Appear) visual.localScale = Vector3.zero;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (reaction == Reaction.Appear) return; // triggered by proximity in Update, not contact
            if (!other.GetComponentInParent<PlayerMotor2D>()) return;
            // Without repeat, a touch while a reaction runs (t at zero or above) or once it is
            // done is ignored.
            if (done || (!repeat && t >= 0)) return;
            var rb = other.attachedRigidbody;
            // Faces the reaction away from her motion: a leftward velocity gives -1, anything else
            // gives 1.
            dir = rb != null && rb.linearVelocity.x < 0 ? -1f : 1f;
            Trigger();
        }

        void Trigger()
        {
            t = 0;
            if (!string.IsNullOrEmpty(sound) && OneShotDirector.Instance != null)
                OneShotDirector.Instance.Rabbit.Play(sound, volume, Random.Range(0.92f, 1.1f));
            if (reaction == Reaction.FlyAway)
            {
                flyVelocity = new Vector3(dir * Random.Range(1.5f, 3f), Random.Range(3f, 5f), 0);
                if (becomeSprite != null && sr != null)
                {
                    // The sprite swap turns it into a bird, which then hands over to the flock.
                    sr.sprite = becomeSprite;
                    // Handing over only works when a director exists; otherwise the swapped sprite
                    // flies off through the FlyAway case in Update.
                    if (OneShotDirector.Instance != null)
                    {
                        OneShotDirector.Instance.FlockJoin(visual.position);
                        done = true;
                        visual.gameObject.SetActive(false);
                    }
                }
            }
        }

        void Update()
        {
            if (reaction == Reaction.Appear)
            {
                if (player == null)
                {
                    // The player may not exist yet; look her up until she does.
                    var pm = FindAnyObjectByType<PlayerMotor2D>();
                    if (pm != null) player = pm.transform;
                }
                // Only horizontal distance counts, so height differences never keep it hidden.
                if (t < 0 && player != null && Mathf.Abs(player.position.x - transform.position.x) < appearDistance) Trigger();
            }

            // t below zero means idle; every case that finishes sets it back to -1 or sets done.
            if (t < 0 || done) return;
            t += Time.deltaTime;
            switch (reaction)
            {
                case Reaction.Wobble:
                    // A coin being inspected — two small tilts each way, then it settles.
                    visual.localRotation = baseRot * Quaternion.Euler(0, 0, Mathf.Sin(t * 22f) * 14f * Mathf.Exp(-t * 3f) * -dir);
                    visual.localScale = new Vector3(baseScale.x * (1 + 0.12f * Mathf.Exp(-t * 6f)),
                                                    baseScale.y * (1 - 0.1f * Mathf.Exp(-t * 6f)), baseScale.z);
                    if (t > 2f) { t = -1f; visual.localRotation = baseRot; visual.localScale = baseScale; }
                    break;
                case Reaction.Hop:
                    float hop = Mathf.Abs(Mathf.Sin(t * 6f)) * 1.1f * Mathf.Exp(-t * 1.6f);
                    // Drift away as she was spotted, in LOCAL space — the visual's parent may be flipped
                    // or scaled, so a raw world vector would land the wrong way round. A root visual
                    // moves in world space.
                    float drift = dir * (1f - Mathf.Exp(-t * 1.8f)) * 2.5f;
                    Vector3 away = new Vector3(drift, hop, 0);
                    visual.localPosition = basePos + (visual.parent != null ? visual.parent.InverseTransformVector(away) : away);
                    visual.localRotation = baseRot * Quaternion.Euler(0, 0, -dir * t * 400f * Mathf.Exp(-t)); // little nervous flip
                    // Makes the drifted spot the new rest position, so a later hop starts from
                    // where the last one ended.
                    if (t > 3f) { basePos = visual.localPosition; t = -1f; }
                    break;
                case Reaction.FlyAway:
                    flyVelocity += new Vector3(0, 0.6f, 0) * Time.deltaTime; // a little more lift, without it looking pulled
                    visual.position += flyVelocity * Time.deltaTime;
                    visual.localRotation = baseRot * Quaternion.Euler(0, 0, Mathf.Sin(t * 5f) * 12f);
                    // Fully opaque until t = 2, then fades to zero at t = 4, the moment it is
                    // deactivated.
                    if (sr != null) sr.color = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a * Mathf.Clamp01(1 - (t - 2f) / 2f));
                    if (t > 4f) { done = true; visual.gameObject.SetActive(false); }
                    break;
                case Reaction.Flare:
                    // Starts overbright at 1.6 times white and returns to the stored colour over
                    // 1.2 s.
                    if (sr != null) sr.color = Color.Lerp(Color.white * 1.6f, baseColor, Mathf.Clamp01(t / 1.2f));
                    visual.localScale = baseScale * (1 + 0.35f * Mathf.Exp(-t * 3f));
                    if (t > 1.5f) t = -1f;
                    break;
                case Reaction.Appear:
                    // Pops in — scale overshoots past 1 then settles.
                    float u = Mathf.Clamp01(t / 0.35f);
                    // Sine ease with a bump in the middle: at u = 0.5 the scale is about 0.707 ×
                    // 1.25, or 0.88, and it ends at exactly 1.
                    float pop = u < 1 ? Mathf.Sin(u * Mathf.PI * 0.5f) * (1 + 0.25f * Mathf.Sin(u * Mathf.PI)) : 1f;
                    visual.localScale = baseScale * pop;
                    // Appear never resets t, so it keeps writing the settled base scale every
                    // frame after the pop.
                    break;
            }
            // Without repeat a finished reaction leaves it done, so later touches are ignored.
            if (!repeat && t < 0) done = true;
        }
    }
}
