using UnityEngine;
using UnityEngine.Rendering;

namespace GiftForPlayerOne.OneShot
{
    // Shows the rabbit: picks the frame the movement asks for and keeps it clean.
    public sealed class RabbitSprite : MonoBehaviour
    {
        public enum Feeling { Normal, Happy, Timid, Tired, Sprint, Amazed, Frown, LookDown }
        /// <summary>
        /// Indexed by the enum value, so the enum order and this array stay in step.
        /// </summary>
        static readonly string[] FeelingNames = System.Enum.GetNames(typeof(Feeling));

        string performance = "Normal";
        public string Performance
        {
            get => performance;
            set => performance = string.IsNullOrEmpty(value) ? "Normal" : value;
        }
        public Feeling Emotion
        {
            get => System.Enum.TryParse(performance, out Feeling f) ? f : Feeling.Normal;
            // Any performance name that is not a Feeling reads back as Normal, though it is still
            // played.
            set => performance = FeelingNames[(int)value];
        }
        public float Intensity { get; set; }

        [SerializeField] SpriteRenderer body;
        [SerializeField] string startOutfit = "kinder";

        PlayerMotor2D motor;
        PlayerKnockdownController knockdown;
        Transform visual;
        Sprite[] frames;
        string outfit;
        float squash;
        AudioSource sfx;
        int stepIndex;
        readonly RabbitPlayback playback = new RabbitPlayback();
        float facing = 1f;
        float poseUntil = -1f;
        bool wasGrounded = true;

        public string ForcedPose { get; set; }
        public bool InWater { get; set; }
        // Receives the landing dust.
        public ParticleRig Weather { get; set; }
        public string Outfit => outfit;
        public bool Facing => facing > 0f;

        // Editor-produced animation asset. Falls back to the built-in default layout when none is assigned.
        [Tooltip("Where the states and performances live. Empty = the built-in default layout.")]
        [SerializeField] RabbitAnimationProfile profile;
        public bool IsBaked => body != null;
        public RabbitAnimationProfile Profile
        {
            get => profile != null ? profile : RabbitAnimationProfile.Default;
            set => profile = value;
        }
        // Hides the mesh renderers, creates the sprite body if there is none yet and shows the Down frame.
        public void Bake(Material material)
        {
            var motor = GetComponent<PlayerMotor2D>();
            // Includes inactive children, so renderers switched off now stay off when
            // re-activated.
            foreach (var old in GetComponentsInChildren<MeshRenderer>(true)) old.enabled = false;
            if (body == null)
            {
                var spriteHost = new GameObject("RabbitSprite");
                spriteHost.transform.SetParent(motor != null ? motor.transform : transform, false);
                spriteHost.transform.localPosition = new Vector3(0f, -0.9f, -0.05f);
                body = spriteHost.AddComponent<SpriteRenderer>();
            }
            body.sharedMaterial = material;
            body.sortingOrder = 20;

            var frames = OneShotAssets.Sheet("rabbit_" + startOutfit);
            // Sheets of 10 frames or fewer keep whatever sprite the body already had.
            if (frames.Length > 10)
            {
                // Clamped, so a profile frame past the end of the sheet still draws.
                int down = Profile.FindClip("Down")?.FrameAt(0) ?? 10;
                body.sprite = frames[Mathf.Clamp(down, 0, frames.Length - 1)];
            }
        }

        public void Init(PlayerMotor2D playerMotor)
        {
            motor = playerMotor;
            knockdown = motor.GetComponent<PlayerKnockdownController>();
            foreach (var r in motor.GetComponentsInChildren<MeshRenderer>())
                r.enabled = false;

            var litMat = OneShotAssets.DepthLitMaterial != null ? OneShotAssets.DepthLitMaterial : OneShotAssets.BakedMaterial;
            if (body == null)
                Bake(litMat);
            visual = body.transform;
            // Done after Bake so a body that existed before Init still gets the runtime material.
            body.sharedMaterial = OneShotAssets.Runtime(body.sharedMaterial, litMat);

            sfx = gameObject.AddComponent<AudioSource>();
            sfx.playOnAwake = false;
            // Cleared so SetOutfit does not return early when startOutfit matches a stale value.
            outfit = null;
            SetOutfit(startOutfit);
        }

        // Swaps the outfit: just the sheet the frames are taken from, so nothing about her moves is taken
        // apart and nothing is waited for.
        public void SetOutfit(string name)
        {
            if (outfit == name)
                return;
            var sheet = OneShotAssets.Sheet("rabbit_" + name);
            // A sheet under 12 frames is ignored and the current outfit and frames stay in place.
            if (sheet.Length < 12)
                return;
            outfit = name;
            frames = sheet;
        }

        public void Play(string clip, float volume = 1f, float pitch = 1f)
        {
            var audio = OneShotAssets.Clip("Sfx/" + clip);
            if (audio == null)
                return;
            sfx.pitch = pitch;
            sfx.PlayOneShot(audio, volume);
        }

        // Holds a pose for a beat.
        public void HoldPose(string pose, float seconds)
        {
            ForcedPose = pose;
            // Each hold starts from its own first frame: `PosePhase` only ever rises otherwise.
            playback.ResetPosePhase();
            poseUntil = Time.time + seconds;
        }

        // Owns appearance only. Positions and physics belong to the movement code that already ran.
        void LateUpdate()
        {
            if (motor == null || frames == null)
                return;
            // poseUntil is -1 while no timed hold is running, so a pose set directly on ForcedPose
            // never expires.
            if (poseUntil > 0f && Time.time >= poseUntil)
            {
                poseUntil = -1f;
                ForcedPose = null;
            }

            // Cancels any rotation inherited from the body so the sprite always stands upright.
            visual.rotation = Quaternion.identity;

            Vector2 v = motor.Body.linearVelocity;
            bool grounded = motor.IsGrounded;
            // Down when the pose asks for it or when she is knocked down.
            bool down = ForcedPose == "down" || (knockdown != null && knockdown.State == PlayerControlState.KnockedDown);
            // Below 0.25 units/s the last facing is kept, so she does not flip while stopping.
            if (Mathf.Abs(v.x) > 0.25f)
                facing = Mathf.Sign(v.x);

            // Landing and takeoff are cleaner as moment events than as threshold checks tucked
            // inside the animator's idle math.
            if (grounded && !wasGrounded && !down)
            {
                // Harder landings squash more: falling at 10 units/s gives 0.3 + 0.12, clamped to
                // 0.3.
                squash = Mathf.Clamp(-v.y * 0.03f + 0.12f, 0.1f, 0.3f);
                Play("land", 0.35f, Random.Range(0.9f, 1.1f));
                // A small puff of dust where she lands.
                Weather?.Burst("motes", transform.position + Vector3.down * 0.85f, 4);
            }
            // A walk off a ledge (upward speed 1 or less) gets no jump stretch or sound.
            if (!grounded && wasGrounded && v.y > 1f)
            {
                squash = -0.18f;
                Play("jump", 0.3f, Random.Range(0.95f, 1.08f));
            }
            wasGrounded = grounded;
            // Squash decays to zero at 1.4 per second, so a 0.3 landing squash settles in about
            // 0.2 s.
            squash = Mathf.MoveTowards(squash, 0f, Time.deltaTime * 1.4f);

            var input = new RabbitFrameInput
            {
                deltaTime = Time.deltaTime,
                velocityX = v.x,
                velocityY = v.y,
                grounded = grounded,
                down = down,
                forcedPose = ForcedPose,
                performance = performance,
                intensity = Intensity,
                facing = facing
            };
            RabbitFrameResult result = playback.Advance(in input, Profile, frames.Length);

            if (result.stepped)
            {
                // Shallow water changes the sound under the same timing.
                if (InWater)
                    Play("splash", 0.28f, Random.Range(0.85f, 1.2f));
                else
                    Play("step_" + (stepIndex++ % 3), result.stepVolume, Random.Range(0.9f, 1.15f));
            }

            body.flipX = result.flipX;
            // Clamped, so a frame past the end of the sheet never indexes out of range.
            body.sprite = frames[Mathf.Clamp(result.frame, 0, frames.Length - 1)];

            // Width grows as height shrinks, so a negative squash stretches her tall and thin.
            float horizontal = 1f + squash;
            float vertical = 1f - squash;
            visual.localScale = new Vector3(horizontal, vertical, 1f);
        }
    }
}
