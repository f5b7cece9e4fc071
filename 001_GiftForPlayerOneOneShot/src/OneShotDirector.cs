/*
 * A presentation layer that sits over a side-scrolling player. Awake finds the player motor, input
 * router, knockdown controller, stage controller and camera rig; it builds mood, music and story
 * objects, re-materials scene sprites, and registers position-triggered beats. Each Update reads
 * the player's body position, which drives music, fires each beat once, and updates outfits,
 * lights, the paper flock and the acting. Coroutines that pause the player share the `held` and
 * `lying` flags and the motor's AutoRunOwner. Each hands the run back only if it still owns it.
 * Handlers for stage changes, knockdowns and memory fragments are attached at the end of Awake and
 * removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GiftForPlayerOne.OneShot
{
    // One Shot sits on top of the core: it subscribes to fragments / stage changes /
    // knockdown, builds its own mood, music and story UI, and forces only its art.
    [DefaultExecutionOrder(-50)]
    public sealed class OneShotDirector : MonoBehaviour
    {
        /// <summary>
        /// When true, Start turns gameplay input off and plays the story opening until any key is
        /// pressed; when false it only fades in from black. Update's wake-up check also skips
        /// waiting for OpeningDone when this is false.
        /// </summary>
        [SerializeField] private bool playOpening = true;

        /// <summary>
        /// Both band tints are copied into the mood director once, in Awake, right after it is
        /// built; nothing in this class copies them again later.
        /// </summary>
        [Header("Sprite depth bands (tint only; the base material / shader is never changed by a band)")]
        [Tooltip("OneShotSpriteDepthLit renderers: foreground = mid x foregroundOfMid; background = mid (the lit shader does the aerial perspective).")]
        [SerializeField] private OneShotAssets.BandTint litBands = OneShotAssets.BandTint.DepthLitDefault;

        [Tooltip("OneShotSprite (unlit) renderers: glows, light shafts, sky overlays. Legacy grading.")]
        [SerializeField] private OneShotAssets.BandTint unlitBands = OneShotAssets.BandTint.LegacyUnlit;

        [Tooltip("First matching track wins. Put area overrides before the unbounded main track.")]
        [SerializeField] private SpatialMoodTrack[] moodTracks;

        /// <summary>
        /// Core components gathered in Awake. If no motor is found the component disables itself
        /// before any of the others are looked up.
        /// </summary>
        private PlayerMotor2D motor;
        private PlayerInputRouter input;
        private PlayerKnockdownController knockdown;
        private StageRuntimeController stages;
        private PerspectiveCameraRig2D rig;

        /// <summary>
        /// Created in Awake: mood and music as children of this object, the story UI as its own
        /// root object.
        /// </summary>
        private MoodDirector mood;
        private MusicDirector music;
        private StoryUI story;
        private RabbitSprite rabbit;
        private PaceCompanion pencil;
        private Transform diploma;
        private Transform doorChild;

        // Water surface area; inside it the rabbit reads as in water.
        private Rect pond;

        // Story trigger positions, from the named scene objects (fallbacks otherwise).
        private float abyssX, trophyX, homeworkX, createX, stageStart, fallX, realityX;
        /// <summary>
        /// Each entry is an x threshold, a ceiling on y and an action. The indices of this list are
        /// the keys stored in `fired`, so entries may only be appended, never removed or reordered.
        /// </summary>
        private readonly List<(float x, float maxY, Action act)> beats = new List<(float, float, Action)>();
        /// <summary>
        /// Indices of beats that have already run; each beat runs at most once per play.
        /// </summary>
        private readonly HashSet<int> fired = new HashSet<int>();
        /// <summary>
        /// Latched by the first move or jump after the opening; only then is the lying "down" pose
        /// from Start released.
        /// </summary>
        private bool awake;
        /// <summary>
        /// Latches the one-time reaction to picking up the pencil.
        /// </summary>
        private bool pencilCaught;
        /// <summary>
        /// Once set, baseOutfit stays "gown" and OnStage stops changing it.
        /// </summary>
        private bool gowned;
        /// <summary>
        /// Outfit applied every frame outside the stage costume run; OnStage updates it until the
        /// gown is taken.
        /// </summary>
        private string baseOutfit = "kinder";
        /// <summary>
        /// Only TrophyFall sets this and nothing here clears it, so the trophy fall plays at most
        /// once. It also keeps UpdateActing from easing the run.
        /// </summary>
        private bool lying;
        /// <summary>
        /// Seconds until the next costume change on the stage. It starts at 0, so the first change
        /// happens on the first frame there.
        /// </summary>
        private float costumeTimer;
        /// <summary>
        /// Index into Lives, advanced before use. The first stage outfit is therefore Lives[1]
        /// ("life_painter"); Lives[0] appears only after wrapping past index 7.
        /// </summary>
        private int costume;
        /// <summary>
        /// Eight outfit names cycled during the stage costume run, wrapping with modulo
        /// Lives.Length.
        /// </summary>
        private static readonly string[] Lives =
        {
            "life_doctor", "life_painter", "life_lawyer", "life_teacher",
            "life_photo", "life_engineer", "life_actor", "life_designer",
        };

        /// <summary>
        /// Created inactive in AddHerLight; Update sets it active or inactive every frame.
        /// </summary>
        private GameObject herLight;
        /// <summary>
        /// Created once by TuckPencil and repositioned every frame in Update to sit behind the ear
        /// the player faces.
        /// </summary>
        private Transform earPencil;
        private SpriteRenderer earPencilSprite;
        /// <summary>
        /// The first sprite renderer under the player that carries no SceneLight2D; its flipX tells
        /// which way she faces.
        /// </summary>
        private SpriteRenderer rabbitBody;
        /// <summary>
        /// Added in InitActing; the beats and handlers that use it only fire after Awake has
        /// finished.
        /// </summary>
        private PaperFlock flock;
        private CompanionActor companion;
        /// <summary>
        /// Chosen once in InitActing: scene-authored performance resolution, or the legacy cue list
        /// otherwise.
        /// </summary>
        private bool performanceAuthored;
        private List<LegacyPerformanceCues.Cue> legacyFeelings;
        /// <summary>
        /// One-time latches, so the meeting smile and the farewell each run once.
        /// </summary>
        private bool companionMetHandled, companionLookedBack;
        /// <summary>
        /// One-time latches for the landing crouch, the menu card and the first transform pose.
        /// </summary>
        private bool landed, menuShown, firstTransform;
        /// <summary>
        /// Birds joined through FlockJoin, capped at 5. They are added to the flock target only
        /// left of trophyX and right of CUE_PrimaryRiver.
        /// </summary>
        private int joinedBirds;
        /// <summary>
        /// Sorted by x in InitActing. UpdateActing uses the last entry whose x the player has
        /// reached.
        /// </summary>
        private readonly List<(float x, int birds)> birdPlan = new List<(float, int)>();
        /// <summary>
        /// Story x positions resolved in InitActing. kinderEnd is the x past which UpdateActing may
        /// ease the run back in.
        /// </summary>
        private float escapeX, breakX, ascentX, gradX, stageEnd, kinderEnd;
        /// <summary>
        /// Zero-width default rects when the named zone object or its BoxCollider2D is missing; the
        /// checks that use them test width or xMin.
        /// </summary>
        private Rect fallZone, ascentZone;
        /// <summary>
        /// Exclusive lock shared by Hold, DoorScene and CompanionFarewell. Hold gives up if it is
        /// set, CompanionFarewell waits for it, and DoorScene takes it without checking.
        /// </summary>
        private bool held;
        /// <summary>
        /// Looked up lazily by EndingDone and cached once found.
        /// </summary>
        private GraduationSequence ending;

        public StoryUI Story => story;
        public MoodDirector Mood => mood;
        public MusicDirector Music => music;
        public RabbitSprite Rabbit => rabbit;
        /// <summary>
        /// Recounted by NpcDresser on every read.
        /// </summary>
        public int DressedNpcs => NpcDresser.Count();
        /// <summary>
        /// Set in Awake even when the component then disables itself for lack of a player.
        /// OnDestroy clears it only if it still points at this instance.
        /// </summary>
        public static OneShotDirector Instance { get; private set; }

        // The static must not leak across play-mode re-entries.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => Instance = null;

        /// <summary>
        /// Swaps the material of every SpriteRenderer in the scene, inactive ones included, for a
        /// clone from OneShotAssets. Sprites under a PlayerMotor2D get RuntimeFor, and all others
        /// get ForDepth by their world z. Renderers whose material has no base (BaseOf returns
        /// null) are left alone. Awake calls this after the backdrops and NPC dressing so their
        /// renderers are covered too.
        /// </summary>
        private static void UseRuntimeSpriteMaterial()
        {
            foreach (var sr in FindObjectsByType<SpriteRenderer>(FindObjectsInactive.Include))
            {
                Material baseMat = OneShotAssets.BaseOf(sr.sharedMaterial);
                if (baseMat == null) continue;
                // Sprites on the player get the runtime clone; everything else gets the clone
                // for its depth band.
                bool embedded = sr.GetComponentInParent<PlayerMotor2D>() != null;
                Material mat = embedded
                    ? OneShotAssets.RuntimeFor(baseMat)
                    : OneShotAssets.ForDepth(baseMat, sr.transform.position.z);
                // A clone whose shader differs from its base is rejected and the renderer keeps
                // its current material, so a depth band can never change a renderer's shader.
                if (mat.shader != baseMat.shader)
                {
                    Debug.LogError($"[OneShot] depth band clone {mat.name} lost the shader of " +
                                   $"{baseMat.name}; {sr.name} keeps its base", sr);
                    continue;
                }
                sr.sharedMaterial = mat;
            }
        }

        /// <summary>
        /// Returns silently when the blob sprite is missing. The shadow is parented to this
        /// director, not to the player; the SceneLight2D in Follow role keeps it on the player's
        /// transform. Sorting order -5 puts it behind renderers at order 0 or above.
        /// </summary>
        private void AddPlayerShadow()
        {
            var sprite = Resources.Load<Sprite>("Sprites/prop_lt_blob");
            if (sprite == null) return;
            var shadow = new GameObject("Player Shadow (follows)");
            shadow.transform.SetParent(transform, false);
            var sr = shadow.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sharedMaterial = OneShotAssets.LightMaterial;
            sr.sortingOrder = -5;
            var light = shadow.AddComponent<SceneLight2D>();
            light.Configure(SceneLight2D.Role.Follow, 0.5f, Color.black, 1f, 4f);
            light.Follow(motor.transform, null);
        }

        private void AddHerLight()
        {
            // A real point light follows her; Update switches it on past the trophy and off
            // back in reality.
            herLight = new GameObject("Her Light (follows, real point light)");
            herLight.transform.SetParent(transform, false);
            var light = herLight.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.86f, 0.62f);
            light.range = 6.5f;
            light.shadows = LightShadows.None;
            herLight.AddComponent<MoodLight>().Configure(MoodLight.Mode.Follow, 2.4f, 0.08f, -130f, 0f);
            // Starts inactive; Update turns it on only inside its trophy-to-reality window.
            herLight.SetActive(false);
        }

        /// <summary>
        /// The order of steps matters. Mood is built before the rabbit, because rabbit.Weather
        /// comes from mood's children. Backdrops and NPC dressing come before
        /// UseRuntimeSpriteMaterial. FindStoryObjects must run before BuildBeats and InitActing,
        /// since both read abyssX, fallX, trophyX, realityX and stageStart. Event handlers are
        /// attached last, once everything they touch exists.
        /// </summary>
        private void Awake()
        {
            // Set before the player check, so Instance is non-null even in a scene without a
            // player.
            Instance = this;
            motor = FindAnyObjectByType<PlayerMotor2D>();
            if (motor == null)
            {
                Debug.LogWarning("[OneShot] no player in the scene; presentation layer disabled.");
                enabled = false;
                return;
            }

            input = motor.GetComponent<PlayerInputRouter>();
            knockdown = motor.GetComponent<PlayerKnockdownController>();
            stages = FindAnyObjectByType<StageRuntimeController>();
            rig = FindAnyObjectByType<PerspectiveCameraRig2D>(FindObjectsInactive.Include);
            // Adds a listener only when the scene has none, so audio is heard without creating a
            // second listener.
            if (FindAnyObjectByType<AudioListener>() == null)
            {
                gameObject.AddComponent<AudioListener>();
            }
            gameObject.AddComponent<PixelLook>();

            mood = new GameObject("OneShot Mood").AddComponent<MoodDirector>();
            mood.transform.SetParent(transform, false);
            mood.Build(motor.transform, rig, AnchorX, moodTracks);
            mood.LitBands = litBands;
            mood.UnlitBands = unlitBands;

            music = new GameObject("OneShot Music").AddComponent<MusicDirector>();
            music.transform.SetParent(transform, false);

            story = new GameObject("OneShot Story UI", typeof(RectTransform)).AddComponent<StoryUI>();
            story.Build();

            // Backdrops are painted only if no object with this name exists yet, so a painted set
            // already in the scene is not duplicated.
            if (GameObject.Find("ONESHOT_Backdrops") == null)
            {
                new GameObject("ONESHOT_Backdrops").AddComponent<BackdropPainter>()
                    .Paint(AnchorX, OneShotAssets.SpriteMaterial, OneShotAssets.DepthLitSpriteMaterial);
            }
            NpcDresser.DressAll(OneShotAssets.DepthLitSpriteMaterial);
            UseRuntimeSpriteMaterial();

            // Reuses a RabbitSprite already on the player, or adds one.
            rabbit = motor.GetComponent<RabbitSprite>();
            if (rabbit == null) rabbit = motor.gameObject.AddComponent<RabbitSprite>();
            rabbit.Init(motor);
            rabbit.Weather = mood.GetComponentInChildren<ParticleRig>();

            AddPlayerShadow();
            AddHerLight();
            gameObject.AddComponent<CreditsCast>();
            HidePlaceholders();
            FindStoryObjects();
            BuildMusic();
            BuildBeats();
            InitActing();

            if (stages != null) stages.OnStageChanged += OnStage;
            if (knockdown != null) knockdown.StateChanged += OnKnockdown;
            MemoryFragment2D.AnyTouched += OnMemory;
        }

        /// <summary>
        /// Also runs when Awake bailed out early. Removing a handler that was never added is a
        /// no-op for C# events.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            if (stages != null) stages.OnStageChanged -= OnStage;
            if (knockdown != null) knockdown.StateChanged -= OnKnockdown;
            MemoryFragment2D.AnyTouched -= OnMemory;
        }

        /// <summary>
        /// Starts her lying down with no auto run. Update's wake-up check releases the pose on her
        /// first move or jump.
        /// </summary>
        private IEnumerator Start()
        {
            rabbit.ForcedPose = "down";
            motor.AutoRunWeight = 0f;
            if (playOpening)
            {
                input.SetGameplayInputEnabled(false);
                yield return story.Opening(() => Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame);
                input.SetGameplayInputEnabled(true);
            }
            else
            {
                yield return story.FadeRoutine(Color.black, 0f, 0.5f);
            }
            // A pause after the opening or fade, then the first chapter card.
            yield return new WaitForSeconds(1.2f);
            story.Chapter("01", "幼儿园\nKindergarten", "第一次醒来 / 第一次离开\nThe first waking / the first leaving", 5f);
        }

        // Exact position of a named scene object, falling back to a given value.
        public static float AnchorX(string name, float fallback)
        {
            // GameObject.Find only returns active objects and searches on every call; Update and
            // UpdateActing call this each frame for a few cues.
            var go = GameObject.Find(name);
            return go != null ? go.transform.position.x : fallback;
        }

        // The placeholder cards ("NN  Name", "[占位]", the door line) are devboard text.
        // Hide the TextMesh cards only, and the camera A/B canvas.
        public static void HidePlaceholders()
        {
            // The first alternative matches text starting with two digits and two whitespace
            // characters, e.g. "03  Middle". The second matches two whitespace characters followed
            // by a Latin letter anywhere in the text.
            var numbered = new System.Text.RegularExpressions.Regex(@"^\d\d\s\s|\s\s[A-Za-z]");
            foreach (var text in FindObjectsByType<TextMesh>(FindObjectsInactive.Include))
            {
                if (text.text == null) continue;
                // Only the MeshRenderer is switched off, so the TextMesh objects and their
                // components stay in place.
                if (numbered.IsMatch(text.text) || text.text.Contains("[占位]") || text.text.Contains("如果向前走"))
                {
                    // Disable ONLY the mesh renderer, not the TextMesh component.
                    if (text.TryGetComponent<MeshRenderer>(out var r)) r.enabled = false;
                }
            }
            var canvas = GameObject.Find("Camera A/B Canvas");
            if (canvas != null) canvas.SetActive(false);
        }

        /// <summary>
        /// If several companions are named "Pencil…", the last one enumerated wins. doorChild is
        /// likewise the last MeshRenderer named "Figure" inside x 85–97 with z above 6.
        /// </summary>
        private void FindStoryObjects()
        {
            foreach (var companion in FindObjectsByType<PaceCompanion>(FindObjectsInactive.Include))
            {
                if (companion.name.StartsWith("Pencil")) pencil = companion;
            }
            var dip = GameObject.Find("Diploma");
            diploma = dip != null ? dip.transform : null;
            foreach (var r in FindObjectsByType<MeshRenderer>(FindObjectsInactive.Include))
            {
                if (r.name == "Figure" && r.transform.position.x > 85f && r.transform.position.x < 97f
                    && r.transform.position.z > 6f)
                {
                    doorChild = r.transform;
                }
            }

            // The pond rect is centred on the water object's x, takes its world x scale as its
            // width, and covers a fixed band from y=-2 to y=2. Without that object it stays
            // zero-width, and Update never reports water.
            var water = GameObject.Find("Water (surface)");
            pond = water != null
                ? new Rect(water.transform.position.x - water.transform.lossyScale.x / 2f, -2f,
                    water.transform.lossyScale.x, 4f)
                : default;

            // Fallbacks apply when a named trigger is missing. stageStart sits 10 units past the
            // abyss; with the fallback abyssX of 1216, that is 1226.
            abyssX = AnchorX("TRG_AbyssReached", 1216f);
            trophyX = AnchorX("Trophy Trip", 1277.6f);
            homeworkX = AnchorX("Homework Trip", 292.6f);
            createX = AnchorX("TRG_CreateStart", 1410f);
            fallX = AnchorX("TRG_FallStart", 1180f);
            realityX = AnchorX("TRG_RealityEnter", 1607f);
            stageStart = abyssX + 10f;
        }

        /// <summary>
        /// Scene-authored music regions take precedence; only without them is the legacy cue list
        /// loaded into the music director.
        /// </summary>
        private void BuildMusic()
        {
            if (MusicRegion2D.SceneIsAuthored())
            {
                music.UseSceneLines();
                return;
            }
            foreach (var cue in LegacyMusicCues.Build()) music.AddCue(cue.x, cue.clip, cue.start, cue.volume, cue.fade);
        }

        /// <summary>
        /// maxY defaults to +infinity, so a beat without it fires on x alone.
        /// </summary>
        private void Beat(float x, Action act, float maxY = float.PositiveInfinity)
            => beats.Add((x, maxY, act));

        private void BuildBeats()
        {
            // Trigger positions from the scene, with fallbacks.
            float pri = AnchorX("TRG_PrimarySchoolStart", 110f);
            float mid = AnchorX("TRG_MiddleSchoolStart", 300f);
            float high = AnchorX("TRG_HighSchoolStart", 520f);
            float col = AnchorX("TRG_CollegeLostStart", 800f);
            float escape = AnchorX("B_TransitionStart", 1050f);
            float night = AnchorX("TRG_BlackNightEnter", 1292f);
            float chase = AnchorX("TRG_PencilChaseStart", 1322.5f);
            float grad = AnchorX("TRG_GraduationStart", 1854f);

            float kinderRun = AnchorX("TRG_KindergartenRunStart", 100f);
            // Spacing of the five high school bells when the CUE_HighLoop markers are missing.
            // With fallbacks col=800 and high=520, (800-520-110)/5=34, so the bells ring at x 521,
            // 555, 589, 623 and 657.
            float loop = (col - high - 110f) / 5f;
            float doorLineAt = AnchorX("Door Leaf (open)", 98.9f);
            Beat(AnchorX("Exit Light", 58f) - 0.5f,
                () => Flash(1.1f, 1.6f));

            Beat(62f, () => story.Say("要停留一会吗？\nWould you like to stay a while?", 5f, 34f, new Color(1, 1, 1, 0.9f)));

            // DoorLineSaid finds this beat by recomputing the same x, so both places must keep
            // using "Door Leaf (open)" minus 5.
            Beat(doorLineAt - 5f, () => StartCoroutine(DoorScene()));

            Beat(kinderRun, () => story.Blackout(0.35f, 0.9f, 1.1f));

            Beat(pri + 3f, () => story.Chapter("02", "小学\nPrimary School", "世界开始有规则，但还很宽\nThe world has rules now, but it is still wide", 4.5f));
            Beat(mid + 3f, () => story.Chapter("03", "初中\nMiddle School", "人与世界同时变得嘈杂\nPeople and the world grow loud at once", 4.5f));
            // the watched stretch gets its silence line, then the sticker
            Beat(AnchorX("CUE_Watched", mid + 138f), () => story.Say("……", 2f, 40f, new Color(1, 1, 1, 0.6f)));
            // This shares CUE_Watched with the silence line just above it and fires 7 units later.
            Beat(AnchorX("CUE_Watched", mid + 138f) + 7f, () => StartCoroutine(Sticker()));
            Beat(high - 7f, () => story.PaperStorm(2.6f, 150));
            Beat(high + 6f, () => story.Chapter("04", "高中\nHigh School", "世界越来越窄，目标越来越清楚\nThe world narrows; the goal sharpens", 4.5f));
            // five bells across the high school stretch
            for (int i = 1; i <= 5; i++)
            {
                float x = AnchorX("CUE_HighLoop" + i, high + (i - 1) * loop);
                Beat(x + 1f, () => rabbit.Play("bell", 0.35f));
            }
            Beat(col + 1f, () => Flash(1.4f, 2.2f));
            Beat(col + 34f, () => story.Chapter("05", "大学\nCollege", "", 3f));
            Beat(col + 160f, () => story.Say("然后呢？\nAnd then?", 4.5f, 38f, new Color(0.35f, 0.4f, 0.45f, 0.9f)));
            Beat(escape + 2f, () => story.Chapter("06", "大学坠落\nThe Fall", "逃离虚无\nEscaping the void", 3.5f));
            Beat(escape + 44f, () => story.Say("我为什么要跑？\nWhy am I running?", 2.6f));
            // the void takes her a moment before the card speaks
            Beat(fallX + 0.5f, () =>
            {
                story.Blackout(0.15f, 0.25f, 1.6f, Color.white);
                story.Chapter("07", "大学坠落\nThe Fall", "坠入虚无 / 从过去寻找答案\nFalling into the void / looking to the past for answers", 6f);
            }, maxY: -1.5f);
            Beat(stageStart, () => Flash(0.8f, 1.5f));
            Beat(night + 10f, () => story.Chapter("08", "黑夜\nBlack Night", "证明体系失效\nThe system of proof stops working", 5f));
            Beat(chase + 6f, () => story.Chapter("09", "追逐铅笔\nChasing the Pencil", "第一次真正主动追逐某样东西\nFor the first time, truly chasing something of her own", 4.5f));
            Beat(createX + 3f, () => story.Chapter("10", "创造\nCreate", "改变\nTransform", 5f));
            // Fires only when she is at or below y=2 past realityX+1.
            Beat(realityX + 1f, () =>
            {
                Flash(0.9f, 3f);
                flock?.CircleAll(3.4f);
                StartCoroutine(Hold("breathe", 3.2f, "breath_in"));
            }, maxY: 2f);
            Beat(realityX + 12f, () => story.Chapter("11", "重新回到现实\nBack to Reality", "大家开始拥有各自的人生\nEveryone begins a life of their own", 4.5f));
            Beat(grad + 4f, () => story.Chapter("12", "毕业\nGraduation", "一周目终点\nThe end of the first playthrough", 5f));
        }

        private void Update()
        {
            if (motor == null) return;
            Vector2 p = motor.Body.position;
            // Music level follows the current mood's musicLevel, or 1 when no mood is active.
            music.Level = mood.Current != null ? mood.Current.musicLevel : 1f;
            music.Tick(p.x);

            // Every beat crossed in a frame fires in that frame, in list order. A beat whose maxY
            // is not met stays pending and fires later, once she is at or below it while still at
            // or past its x.
            for (int i = 0; i < beats.Count; i++)
            {
                if (fired.Contains(i) || p.x < beats[i].x || p.y > beats[i].maxY) continue;
                fired.Add(i);
                beats[i].act();
            }

            // First input after the opening, or from the start without one, gets her up.
            if (!awake && (story.OpeningDone || !playOpening) && input.GameplayInputEnabled && (Mathf.Abs(input.Move) > 0.1f || input.JumpHeld))
            {
                // Only the "down" pose from Start is released; a pose forced by something else
                // stays.
                awake = true;
                if (rabbit.ForcedPose == "down") rabbit.ForcedPose = null;
            }

            // The doorway figure leaves once the door line has been said.
            if (doorChild != null && fired.Count > 0 && p.x < AnchorX("CUE_Door", 94f) - 12f
                && doorChild.gameObject.activeSelf && story != null && DoorLineSaid())
            {
                // The doorway figure is hidden once the door line has played and she is back more
                // than 12 units left of CUE_Door (with the fallback 94, x below 82). DoorLineSaid
                // is checked last, so its beat scan runs only when the other conditions hold.
                doorChild.gameObject.SetActive(false);
            }

            // A zero-width pond (no water object) always reports not in water.
            rabbit.InWater = pond.width > 0f && pond.Contains(p);

            if (herLight != null)
            {
                // On from trophyX+1 to realityX+4. Past realityX it stays on only below y=-1: at
                // realityX+2 it is off at y=0 and on at y=-3.
                herLight.SetActive(p.x > trophyX + 1f && p.x < realityX + 4f && (p.y < -1f || p.x < realityX));
            }

            // Costume: gown from the diploma on; on the stage below the trophy, a run of
            // quickening costume changes.
            UpdateOutfit(p);
            // Outfit runs before acting, so both see this frame's position.
            UpdateActing(p);

            // The pickup is detected by polling Carried each frame and reacted to once.
            if (!pencilCaught && pencil != null && pencil.Carried)
            {
                pencilCaught = true;
                rabbit.Play("sparkle", 0.8f, 1f);
                rabbit.Weather?.Burst("sparks", pencil.transform.position, 40);
                Flash(0.6f, 1.2f);
                TuckPencil();
            }

            // The pencil stays with her, behind one ear (child of the player, turns with her)
            if (earPencil != null)
            {
                // Facing comes from the body sprite's flipX, and the pencil mirrors side, tilt and
                // sprite with it. It sits lower (y 0.5 instead of 1.62) while she lies in the
                // "down" pose.
                bool left = rabbitBody != null && rabbitBody.flipX;
                earPencil.localPosition = new Vector3(left ? -0.32f : 0.32f,
                    rabbit.ForcedPose == "down" ? 0.5f : 1.62f, -0.03f);
                earPencil.localRotation = Quaternion.Euler(0f, 0f, left ? -62f : 62f);
                earPencilSprite.flipX = left;
            }
        }

        // She carries the pencil from here on: one copy of the pickup's sprite behind her ear.
        private void TuckPencil()
        {
            // Leaves without a pencil if the sprite is missing, and never tucks a second one.
            var sprite = Resources.Load<Sprite>("Sprites/prop_pencil_giant");
            if (sprite == null || earPencil != null) return;
            rabbitBody = motor.GetComponentsInChildren<SpriteRenderer>()
                .FirstOrDefault(r => r.GetComponent<SceneLight2D>() == null);
            var go = new GameObject("Pencil (behind her ear)");
            go.transform.SetParent(motor.transform, false);
            earPencil = go.transform;
            // Sized to her head, not to the prop.
            float propSize = Mathf.Max(sprite.rect.width, sprite.rect.height) / sprite.pixelsPerUnit;
            go.transform.localScale = Vector3.one * (0.8f / Mathf.Max(0.1f, propSize));
            earPencilSprite = go.AddComponent<SpriteRenderer>();
            earPencilSprite.sprite = sprite;
            earPencilSprite.sharedMaterial = OneShotAssets.RuntimeFor(
                rabbitBody != null ? rabbitBody.sharedMaterial : OneShotAssets.DepthLitMaterial);
            // One sorting step above the body, or 21 when no body renderer was found.
            earPencilSprite.sortingOrder = (rabbitBody != null ? rabbitBody.sortingOrder : 20) + 1;
            earPencilSprite.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }

        // Has the door beat fired yet?
        private bool DoorLineSaid()
        {
            // The door beat is found by recomputing its x and comparing approximately. If another
            // beat had the same x, the first match in the list decides.
            float doorWindow = AnchorX("Door Leaf (open)", 98.9f) - 5f;
            for (int i = 0; i < beats.Count; i++)
            {
                if (Mathf.Approximately(beats[i].x, doorWindow)) return fired.Contains(i);
            }
            return false;
        }

        /// <summary>
        /// Stages past high school all map to "college", or "gown" once gowned. After the gown is
        /// taken the result is ignored.
        /// </summary>
        private void OnStage(StageProfile profile)
        {
            if (profile == null) return;
            string outfit = profile.Stage switch
                {
                    StageId.Kindergarten => "kinder",
                    StageId.PrimarySchool => "primary",
                    StageId.MiddleSchool => "middle",
                    StageId.HighSchool => "high",
                    _ => gowned ? "gown" : "college",
                };
            if (!gowned) baseOutfit = outfit;
        }

        // Diploma = the cap and gown; taken on the ground only.
        private void UpdateOutfit(Vector2 p)
        {
            // The gown is taken on reaching diploma x minus 0.5 while above y=-2. It happens once,
            // and the diploma object is deactivated.
            if (!gowned && diploma != null && p.x >= diploma.position.x - 0.5f && p.y > -2f)
            {
                gowned = true;
                baseOutfit = "gown";
                diploma.gameObject.SetActive(false);
                rabbit.Play("transform", 0.7f, 1f);
                rabbit.Weather?.Burst("confetti", motor.transform.position + Vector3.up, 30);
                rabbit.Weather?.Burst("sparks", motor.transform.position + Vector3.up, 20);
            }
            // The costume run happens between stageStart and trophyX-1 while below y=-120. The
            // interval shrinks with progress k: at k=0 it is 2.6 s; at k=0.5, 0.5^1.4≈0.379 gives
            // 2.6-2.5×0.379≈1.65 s; at k=1 it is 0.1 s.
            if (p.x > stageStart && p.x < trophyX - 1f && p.y < -120f)
            {
                costumeTimer -= Time.deltaTime;
                if (costumeTimer <= 0f)
                {
                    float k = Mathf.InverseLerp(stageStart, trophyX - 1f, p.x);
                    costumeTimer = Mathf.Lerp(2.6f, 0.1f, Mathf.Pow(k, 1.4f));
                    StageBeat(k);
                    costume = (costume + 1) % Lives.Length;
                    rabbit.SetOutfit(Lives[costume]);
                    rabbit.Play("shutter", 0.35f, UnityEngine.Random.Range(0.9f, 1.1f));
                    rabbit.Weather?.Burst("sparks", motor.transform.position + Vector3.up * 0.5f, 8);
                }
            }
            else
            {
                // Applied every frame outside the run, so leaving the stage snaps back to the base
                // outfit.
                rabbit.SetOutfit(baseOutfit);
            }
        }

        /// <summary>
        /// Only the KnockedDown state reacts. Within 4 units of trophyX (and not already lying) it
        /// starts the trophy fall; within 4 of homeworkX it starts a paper storm; anywhere else it
        /// plays a thump.
        /// </summary>
        private void OnKnockdown(PlayerControlState state)
        {
            if (state != PlayerControlState.KnockedDown || motor == null) return;
            float x = motor.Body.position.x;
            if (Mathf.Abs(x - trophyX) < 4f && !lying)
            {
                flock.ScatterAll();
                StartCoroutine(TrophyFall());
            }
            else if (Mathf.Abs(x - homeworkX) < 4f)
            {
                story.PaperStorm(2.2f, 120);
                rabbit.Play("paper", 1f, 1f);
            }
            else
            {
                rabbit.Play("thump", 0.35f, 1.4f);
            }
        }

        // The trophy fall: music and applause cut, she lies in the dark, then the run eases
        // back in.
        private IEnumerator TrophyFall()
        {
            // Timeline: instant black and no input or run; after 3.2 s the ambience returns and
            // black fades out over 3 s; at 7.7 s the pose is released, input returns and the run
            // ramps from 0 to 1 over 1.5 s.
            lying = true;
            music.CutAll();
            mood.CutLoop("applause");
            mood.AmbienceMute = 0f;
            rabbit.Play("thump", 1f, 1f);
            story.FadeTo(Color.black, 1f, 0.05f);
            rabbit.ForcedPose = "down";
            // Owning the run keeps UpdateActing's easing from touching it, since that easing needs
            // no owner. Ownership is handed back only if no one took it meanwhile.
            motor.AutoRunOwner = this;
            motor.AutoRunWeight = 0f;
            input.SetGameplayInputEnabled(false);

            yield return new WaitForSeconds(3.2f);
            mood.AmbienceMute = 1f;
            story.FadeTo(Color.black, 0f, 3f);
            yield return new WaitForSeconds(4.5f);
            rabbit.ForcedPose = null;
            input.SetGameplayInputEnabled(true);
            for (float t = 0f; t < 1.5f; t += Time.deltaTime)
            {
                motor.AutoRunWeight = t / 1.5f;
                yield return null;
            }
            motor.AutoRunWeight = 1f;
            if (motor.AutoRunOwner == this) motor.AutoRunOwner = null;
        }

        // Memory fragments: from the create stretch on they become a transform flourish; on
        // the stage below the abyss a shutter and confetti; elsewhere a chime and sparks.
        private void OnMemory(MemoryFragment2D fragment)
        {
            // The thresholds go by the fragment's position, not the player's. At or past createX-2
            // it gets the transform flourish; past the abyss and below y=-120 a shutter; anywhere
            // else a random chime_0 to chime_4.
            Vector3 at = fragment.transform.position;
            if (at.x >= createX - 2f)
            {
                TransformFlourish(fragment);
                rabbit.Play("transform", 0.8f, 1f);
                rabbit.Weather?.Burst("sparks", at, 45);
                rabbit.Weather?.Burst("motes", at, 20);
                Flash(0.45f, 1f);
            }
            else if (at.x > abyssX && at.y < -120f)
            {
                rabbit.Play("shutter", 0.3f);
                rabbit.Weather?.Burst("confetti", at, 12);
            }
            else
            {
                rabbit.Play("chime_" + UnityEngine.Random.Range(0, 5), 0.7f, 1f);
                rabbit.Weather?.Burst("sparks", at, 25);
            }
        }

        /// <summary>
        /// The sticker rides on her for 3.5 s, then detaches keeping its world pose. It drifts left
        /// and up with growing speed, from (-2.5, 1.2) to about (-6.25, 2.2) after 2.5 s, spins,
        /// fades to transparent, and is destroyed. A missing sprite skips the whole scene.
        /// </summary>
        private IEnumerator Sticker()
        {
            var sprite = OneShotAssets.Single("prop_ban_sign", 16f);
            if (sprite == null) yield break;
            rabbit.Play("paper", 0.8f, 1.3f);
            var go = new GameObject("Sticker (on her)");
            go.transform.SetParent(motor.transform, false);
            go.transform.localPosition = new Vector3(0.25f, 0.55f, -0.2f);
            go.transform.localRotation = Quaternion.Euler(0f, 0f, -18f);
            go.transform.localScale = Vector3.one * 1.3f;
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            // Same material band as the body.
            var body = motor.GetComponentsInChildren<SpriteRenderer>()
                .FirstOrDefault(r => r.GetComponent<SceneLight2D>() == null && r != sr);
            sr.sharedMaterial = OneShotAssets.RuntimeFor(body != null ? body.sharedMaterial : OneShotAssets.DepthLitMaterial);
            sr.sortingOrder = 25;

            yield return new WaitForSeconds(3.5f);
            go.transform.SetParent(null, true);
            Vector3 vel = new Vector3(-2.5f, 1.2f, 0f);
            for (float t = 0f; t < 2.5f; t += Time.deltaTime)
            {
                vel += new Vector3(-1.5f, 0.4f, 0f) * Time.deltaTime;
                go.transform.position += vel * Time.deltaTime;
                go.transform.rotation *= Quaternion.Euler(0f, 0f, 220f * Time.deltaTime);
                sr.color = new Color(1f, 1f, 1f, 1f - t / 2.5f);
                yield return null;
            }
            Destroy(go);
        }

        /// <summary>
        /// Does nothing if any pose is already forced, and afterwards clears only its own pose, so
        /// it never overrides or cancels another.
        /// </summary>
        private IEnumerator Pose(string pose, float seconds)
        {
            if (rabbit.ForcedPose != null) yield break;
            rabbit.ForcedPose = pose;
            yield return new WaitForSeconds(seconds);
            if (rabbit.ForcedPose == pose) rabbit.ForcedPose = null;
        }

        private void Flash(float amount, float seconds)
        {
            StartCoroutine(FlashRoutine(amount, seconds));
        }

        /// <summary>
        /// Exposure falls off quadratically. With amount 1.1 over 1.6 s, at t=0.8 it is
        /// 1.1×0.5×0.5=0.275. Overlapping flashes each write ExposureOverride every frame, and
        /// whichever ends first sets it to 0 while the others keep writing.
        /// </summary>
        private IEnumerator FlashRoutine(float amount, float seconds)
        {
            for (float t = 0f; t < seconds; t += Time.deltaTime)
            {
                mood.ExposureOverride = amount * (1f - t / seconds) * (1f - t / seconds);
                yield return null;
            }
            mood.ExposureOverride = 0f;
        }

        // ---------- Acting: flock, companion, held poses ----------

        public PaperFlock Flock => flock;
        public CompanionActor Companion => companion;

        /// <summary>
        /// Runs after BuildBeats, so the beats added here come after the story beats in the list
        /// and run after them when crossed in the same frame.
        /// </summary>
        private void InitActing()
        {
            void Birds(float x, int n) => birdPlan.Add((x, n));
            float pri = AnchorX("TRG_PrimarySchoolStart", 110f);
            float mid = AnchorX("TRG_MiddleSchoolStart", 300f);
            float high = AnchorX("TRG_HighSchoolStart", 520f);
            float col = AnchorX("TRG_CollegeLostStart", 800f);
            escapeX = AnchorX("B_TransitionStart", 1050f);
            breakX = AnchorX("TRG_BreakingGroundStart", 1130f);
            ascentX = AnchorX("TRG_AscendingStart", 1518f);
            gradX = AnchorX("TRG_GraduationStart", 1854f);
            stageEnd = trophyX;
            // Zones are the authored BoxCollider2D rectangles, not the transform positions.
            fallZone = ZoneRect("ZONE_Falling");
            ascentZone = ZoneRect("ZONE_AscendingWrap");
            // Kindergarten ends at the end of its free-move zone.
            var kin = ZoneRect("ZONE_KindergartenFreeMove");
            // Kindergarten ends 0.5 units past the free-move zone's right edge, or at the primary
            // school trigger when the zone is missing.
            kinderEnd = kin.width > 0 ? kin.xMax + 0.5f : AnchorX("TRG_PrimarySchoolStart", 110f);

            flock = gameObject.AddComponent<PaperFlock>();
            flock.Init(motor.transform);
            var meet = GameObject.Find("CUE_CompanionMeet");
            // The companion exists only if an active CUE_CompanionMeet is found; its slow and wave
            // points default to 40 and 48 units past the meeting.
            if (meet != null)
            {
                companion = new GameObject("Companion (glowing)").AddComponent<CompanionActor>();
                companion.Init(motor.transform, meet.transform.position.x,
                    AnchorX("CUE_CompanionSlow", meet.transform.position.x + 40f),
                    AnchorX("CUE_CompanionWave", meet.transform.position.x + 48f));
            }

            performanceAuthored = RabbitPerformanceResolver.SceneIsAuthored();
            if (!performanceAuthored) legacyFeelings = LegacyPerformanceCues.Build();

            // Flock plan: bird count from each position on.
            Birds(-1000f, 0); // no birds at the start
            Birds(AnchorX("CUE_PrimaryEvening", pri + 180f), 1);
            Birds(mid, 2);
            Birds(AnchorX("CUE_Watched", mid + 138f), 1);
            Birds(AnchorX("CUE_CompanionMeet", mid + 190f), 3);
            Birds(high, 1);
            Birds(AnchorX("CUE_Rally", high + 250f), 2);
            Birds(col, 1);
            Birds(escapeX, 2);
            Birds(fallX, 0);
            Birds(trophyX + 1f, 0);
            Birds(ascentX, 14);
            Birds(realityX, 6);
            Birds(gradX, 8);
            birdPlan.Sort((a, b) => a.x.CompareTo(b.x));

            Beat(AnchorX("CUE_KinderOutdoor", 57f) + 2.5f, () => rabbit.HoldPose("lookaround", 2.6f));
            Beat(mid + 1.5f, () => StartCoroutine(Hold("breathe", 2.2f, "breath_in")));
            Beat(AnchorX("CUE_Possibility", mid + 64f) + 6f, () => rabbit.HoldPose("wide", 0.9f));
            Beat(AnchorX("CUE_Watched", mid + 138f) + 30f, () => StartCoroutine(Hold("breathe", 1.8f, "breath_in")));
            Beat(AnchorX("CUE_FamilyMore", mid + 170f) + 6f, () => StartCoroutine(Hold("frown", 1.6f, null)));
            Beat(col + 16f, () => StartCoroutine(Hold("lookaround", 3.4f, null)));
            // the micro gates: a rising bell as each one comes up
            for (int i = 1; i <= 4; i++)
            {
                float pitch = 1f + i * 0.12f;
                var gate = GameObject.Find("CUE_Micro" + i);
                // pitch is declared inside the loop, so each lambda keeps its own value: 1.12,
                // 1.24, 1.36, 1.48. Missing gates simply add no beat.
                if (gate != null) Beat(gate.transform.position.x + 0.5f, () => rabbit.Play("bell", 0.4f, pitch));
            }
            Beat(AnchorX("CUE_GateRun", col - 32f) - 1f, () => rabbit.Play("bell", 0.6f, 0.8f));
        }

        // The zone's authored rectangle from its BoxCollider2D.
        public static Rect ZoneRect(string name)
        {
            // The rect comes from the object's position plus the collider offset and size;
            // transform scale and rotation are not applied. Position (10,0), offset (1,2) and size
            // (4,6) give Rect(9,-1,4,6). A missing object or collider returns a zero rect.
            var go = GameObject.Find(name);
            if (go == null || !go.TryGetComponent<BoxCollider2D>(out var z)) return default;
            return new Rect((Vector2)go.transform.position + z.offset - z.size / 2f, z.size);
        }

        // Per-frame acting: emotion, flock targets, companion, run easing, landing, menu.
        private void UpdateActing(Vector2 p)
        {
            if (performanceAuthored)
                rabbit.Performance = RabbitPerformanceResolver.Resolve(p);
            else
                rabbit.Emotion = LegacyPerformanceCues.Resolve(legacyFeelings, fallZone, p);
            // While sprinting past escapeX, intensity ramps from 0 at escapeX to 1 at breakX+30:
            // with fallbacks 1050 and 1130, x=1105 gives 0.5. Otherwise it holds at 0.3.
            rabbit.Intensity = rabbit.Performance == "Sprint" && p.x >= escapeX
                ? Mathf.InverseLerp(escapeX, breakX + 30f, p.x)
                : 0.3f;

            // Paper flock: the planned count, overridden on the stage and the create stretch.
            int target = 0;
            // The list is sorted, so the last entry reached sets the count.
            foreach (var (x, birds) in birdPlan)
            {
                if (p.x >= x) target = birds;
            }
            // On the stage the count climbs from 2 at stageStart to 14 at trophyX, overriding the
            // plan.
            if (p.x >= stageStart && p.x < trophyX && p.y < -100f)
            {
                target = 2 + Mathf.RoundToInt(12f * Mathf.InverseLerp(stageStart, trophyX, p.x));
            }
            // On the create stretch below y=-100 the count climbs from 1 at createX to 12 at
            // ascentX.
            if (p.x >= createX && p.x < ascentX && p.y < -100f)
            {
                target = 1 + Mathf.RoundToInt(11f * Mathf.InverseLerp(createX, ascentX, p.x));
            }
            bool belowTrophy = p.x < trophyX;
            flock.Target = target + (belowTrophy && p.x > AnchorX("CUE_PrimaryRiver", 0f) ? joinedBirds : 0);
            // Pages only lift inside the ascent zone.
            flock.Lively = ascentZone.width > 0f
                           && p.x >= ascentZone.xMin - 1f && p.x <= ascentZone.xMax + 2f
                           && p.y > ascentZone.yMin + 1f;

            // Companion: a smile when they meet, a farewell after it has gone.
            if (companion != null)
            {
                // Each reaction is latched so it runs once. The farewell waits until the companion
                // has been gone for more than 1.2 s.
                if (companion.Met && !companionMetHandled)
                {
                    companionMetHandled = true;
                    StartCoroutine(Hold("smile", 2f, "chime_2"));
                }
                if (companion.Gone && !companionLookedBack && Time.time - companion.GoneAt > 1.2f)
                {
                    companionLookedBack = true;
                    StartCoroutine(CompanionFarewell());
                }
            }

            // Past kindergarten, the scene run eases back in whenever nothing else owns it.
            if (motor.AutoRunOwner == null && motor.AutoRunWeight < 1f && !held && !lying
                && input.GameplayInputEnabled && p.x > kinderEnd)
            {
                // Moves at 1/1.2 per second, so a full ramp from 0 takes 1.2 s. It only happens
                // with no owner, no held or lying pose, input on and past kindergarten.
                motor.AutoRunWeight = Mathf.MoveTowards(motor.AutoRunWeight, 1f, Time.deltaTime / 1.2f);
            }
            // The landing crouch plays once, on the first grounded frame below y=-120 between the
            // fall zone's left edge and abyssX+12.
            if (!landed && motor.IsGrounded && p.y < -120f && p.x >= fallZone.xMin && p.x < abyssX + 12f)
            {
                landed = true;
                StartCoroutine(Hold("crouch", 1.6f, "land"));
            }

            // Main menu after the ending has finished and a key is pressed.
            if (!menuShown && EndingDone() && Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
            {
                // The menu card is shown once.
                menuShown = true;
                StartCoroutine(story.MenuCard());
            }
        }

        /// <summary>
        /// Searches every frame until a GraduationSequence is found, then reuses it.
        /// </summary>
        private bool EndingDone()
        {
            if (ending == null) ending = FindAnyObjectByType<GraduationSequence>();
            return ending != null && ending.Finished;
        }

        // A held pose: she stops rather than passes by, the run weight freezes with her,
        // and the run resumes where it was.
        private IEnumerator Hold(string pose, float seconds, string sound)
        {
            // Gives up immediately if another held scene runs, so overlapping hold beats are
            // dropped, not queued.
            if (held) yield break;
            held = true;
            bool wasEnabled = input.GameplayInputEnabled;
            input.SetGameplayInputEnabled(false);
            object prevOwner = motor.AutoRunOwner;
            float prevWeight = motor.AutoRunWeight;
            motor.AutoRunOwner = this;
            motor.AutoRunWeight = 0f;
            if (sound != null) rabbit.Play(sound, 0.6f, 1f);
            rabbit.HoldPose(pose, seconds);
            yield return new WaitForSeconds(seconds);
            // The run is restored only if still owned. A previous owner gets back its weight (say
            // 0.4 under a free-move zone); with no previous owner the weight goes straight to 1.
            if (motor.AutoRunOwner == this)
            {
                motor.AutoRunOwner = prevOwner as UnityEngine.Object;
                motor.AutoRunWeight = prevOwner == null ? 1f : prevWeight;
            }
            // Input comes back only if it was on before, so a hold never re-enables input someone
            // else had switched off.
            if (wasEnabled) input.SetGameplayInputEnabled(true);
            held = false;
        }

        // The door scene: input off, run pauses, she looks back, the camera swings back,
        // the line is spoken; then everything returns as it was.
        public bool CompanionFarewellDone { get; private set; }

        /// <summary>
        /// Takes `held` without checking it, zeroes horizontal velocity, swings the camera 6 units
        /// back over 1.4 s, speaks the line, and swings back over 1.2 s after 3.8 s. It then
        /// releases the forced pose and hands the run to ReturnRun. Input is switched back on
        /// regardless of its earlier state.
        /// </summary>
        private IEnumerator DoorScene()
        {
            held = true;
            input.SetGameplayInputEnabled(false);
            motor.AutoRunOwner = this;
            motor.AutoRunWeight = 0f;
            motor.Body.linearVelocity = new Vector2(0f, motor.Body.linearVelocity.y);
            yield return new WaitForSeconds(0.5f);
            rabbit.HoldPose("lookback", 5.2f);
            for (float t = 0f; t < 1.4f; t += Time.deltaTime)
            {
                if (rig != null) rig.HorizontalOffsetExtra = Mathf.SmoothStep(0f, -6f, t / 1.4f);
                yield return null;
            }
            story.Dialogue("如果向前走的话，就再也回不来了哦。\nIf you walk on, you can never come back.", 2.6f);
            yield return new WaitForSeconds(3.8f);
            for (float t = 0f; t < 1.2f; t += Time.deltaTime)
            {
                if (rig != null) rig.HorizontalOffsetExtra = Mathf.SmoothStep(-6f, 0f, t / 1.2f);
                yield return null;
            }
            if (rig != null) rig.HorizontalOffsetExtra = 0f;
            rabbit.ForcedPose = null;
            ReturnRun();
            input.SetGameplayInputEnabled(true);
            held = false;
        }

        /// <summary>
        /// The first active free-move zone reporting the player inside takes ownership. Otherwise
        /// the run has no owner and eases back to full over 1.2 s.
        /// </summary>
        private void ReturnRun()
        {
            // Return to whatever bounds her now: any FreeMove zone she is in, else the scene run.
            foreach (var zone in FindObjectsByType<FreeMoveZone2D>(FindObjectsInactive.Exclude))
            {
                if (!zone.PlayerInside) continue;
                motor.AutoRunOwner = zone;
                return;
            }
            motor.AutoRunOwner = null;
            StartCoroutine(EaseRunBack(1.2f));
        }

        /// <summary>
        /// Stops as soon as anything claims ownership or the weight reaches 1.
        /// </summary>
        private IEnumerator EaseRunBack(float seconds)
        {
            while (motor.AutoRunOwner == null && motor.AutoRunWeight < 1f)
            {
                motor.AutoRunWeight = Mathf.MoveTowards(motor.AutoRunWeight, 1f, Time.deltaTime / seconds);
                yield return null;
            }
        }

        /// <summary>
        /// Waits for any other held scene to finish instead of skipping. Timeline: 1 s slowing to a
        /// stop with music muted to 0.55; a 1.3 s camera swing 4.5 units back; a 1.5 s hold; a 1.2
        /// s swing forward; a 0.7 s breath; then 1.4 s of run and music ramping back.
        /// </summary>
        private IEnumerator CompanionFarewell()
        {
            while (held) yield return null;
            held = true;
            bool wasEnabled = input.GameplayInputEnabled;
            input.SetGameplayInputEnabled(false);
            motor.AutoRunOwner = this;
            // The run slows to a stop, she looks back, the camera swings back and holds, then
            // eases forward again; she resumes her own pace.
            float from = motor.AutoRunWeight;
            for (float t = 0f; t < 1f; t += Time.deltaTime)
            {
                motor.AutoRunWeight = Mathf.Lerp(from, 0f, Mathf.SmoothStep(0f, 1f, t / 1f));
                music.Mute = Mathf.Lerp(1f, 0.55f, t);
                yield return null;
            }
            motor.AutoRunWeight = 0f;
            rabbit.HoldPose("lookback", 2.9f);
            rabbit.Play("breath_in", 0.35f, 0.9f);
            for (float t = 0f; t < 1.3f; t += Time.deltaTime)
            {
                if (rig != null) rig.HorizontalOffsetExtra = Mathf.SmoothStep(0f, -4.5f, t / 1.3f);
                yield return null;
            }
            yield return new WaitForSeconds(1.5f);
            for (float t = 0f; t < 1.2f; t += Time.deltaTime)
            {
                if (rig != null) rig.HorizontalOffsetExtra = Mathf.SmoothStep(-4.5f, 0f, t / 1.2f);
                yield return null;
            }
            if (rig != null) rig.HorizontalOffsetExtra = 0f;
            rabbit.HoldPose("breathe", 0.9f);
            yield return new WaitForSeconds(0.7f);
            if (wasEnabled) input.SetGameplayInputEnabled(true);
            for (float t = 0f; t < 1.4f; t += Time.deltaTime)
            {
                motor.AutoRunWeight = t / 1.4f;
                music.Mute = Mathf.Lerp(0.55f, 1f, t / 1.4f);
                yield return null;
            }
            music.Mute = 1f;
            // The run is reset to full and its owner cleared only if this coroutine still owns it;
            // CompanionFarewellDone is set either way.
            if (motor.AutoRunOwner == this)
            {
                motor.AutoRunWeight = 1f;
                motor.AutoRunOwner = null;
            }
            held = false;
            CompanionFarewellDone = true;
        }

        // ---------- Stage and transform ----------

        // Each costume change on the stage gets a flash and confetti that grow with k.
        private void StageBeat(float k)
        {
            // With k from 0 to 1, the flash grows from 0.15 to 0.6 and the confetti from 4 to 24
            // pieces.
            Flash(0.15f + 0.45f * k, 0.35f);
            rabbit.Weather?.Burst("confetti", motor.transform.position + new Vector3(0f, 3f, 0f),
                Mathf.RoundToInt(4f + 20f * k));
        }

        // Joined birds are capped at five.
        public void FlockJoin(Vector3 at) { joinedBirds = Mathf.Min(joinedBirds + 1, 5); flock.Join(at); }

        /// <summary>
        /// Only the first flourish holds the "wide" pose. Fragments named with the "Old:" prefix
        /// fold away only if they carry a SpriteRenderer.
        /// </summary>
        private void TransformFlourish(MemoryFragment2D fragment)
        {
            if (!firstTransform)
            {
                firstTransform = true;
                rabbit.HoldPose("wide", 1.4f);
            }
            // "Old:" fragments with a sprite fold away.
            if (fragment.name.StartsWith("Old:") && fragment.GetComponent<SpriteRenderer>() != null)
            {
                StartCoroutine(FoldAway(fragment.transform));
            }
        }

        /// <summary>
        /// Over 0.8 s the x scale shrinks to about 0, y stretches to 1.24×, and rotation reaches
        /// 144°. localRotation is overwritten, not added to. The object is then deactivated, not
        /// destroyed.
        /// </summary>
        private IEnumerator FoldAway(Transform t)
        {
            Vector3 s = t.localScale;
            for (float k = 0f; k < 0.8f; k += Time.deltaTime)
            {
                t.localScale = new Vector3(s.x * (1f - k / 0.8f), s.y * (1f + 0.3f * k), s.z);
                t.localRotation = Quaternion.Euler(0f, 0f, k * 180f);
                yield return null;
            }
            t.gameObject.SetActive(false);
        }
    }
}
