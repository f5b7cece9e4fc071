/*
 * Drives OneShotDirector through small built scenes and checks its responses: the rabbit's outfit,
 * the knockdown sequence, sounds and particles for memory fragments, the performance she shows,
 * and the end menu. Each test lays out boxes, anchors and markers first and only then builds the
 * director with OneShotScene, so the director finds them when it starts. The helpers here build
 * those layouts and step the engine frame by frame, recording outfit changes against the engine
 * clock so their spacing can be measured. Within a test the steps build on the state left by
 * earlier ones, so their order matters.
 */
using System.Collections.Generic;
using System.Linq;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace GiftForPlayerOne.Tests
{
    /// <summary>OneShotDirector's reactions to the core: outfits, knockdowns, memories, the
    /// rabbit's performance and the end menu. Story anchors are placed near her start, as named
    /// scene objects the director reads in Awake.</summary>
    public sealed class OneShotReactionTests : SceneTest
    {
        /// <summary>
        /// A profile whose only set field is the stage id, which is all ApplyStage needs here to
        /// pick an outfit.
        /// </summary>
        private static StageProfile Profile(StageId stage)
            => ScriptableObject.CreateInstance<StageProfile>().Set("stage", stage);

        /// <summary>
        /// The last Box argument is passed true, as with the trip boxes. A fragment folds away only
        /// if it has a SpriteRenderer and its name starts with "Old:";
        /// CreateStretchWinsOverTheStageAndOnlyOldSpritesFold checks each half of that rule on its
        /// own.
        /// </summary>
        private static MemoryFragment2D Fragment(string name, float x, float y, bool sprite = false)
        {
            GameObject go = Box(name, new Vector2(x, y), Vector2.one, true);
            if (sprite) go.AddComponent<SpriteRenderer>();
            return go.AddComponent<MemoryFragment2D>();
        }

        // Her outfit changes over some seconds, each with its time.
        private static List<(float at, string outfit)> Changes(OneShotDirector d, float seconds)
        {
            var seen = new List<(float, string)>();
            string last = d.Rabbit.Outfit;
            // Runs seconds × 60 frames, for example 6 s gives 360 frames, and takes each frame as
            // a sixtieth of a second.
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++)
            {
                Engine.Frame();
                // Records only transitions and never the starting outfit. The assignment inside
                // the tuple moves last forward, so an outfit that holds for many frames is
                // recorded once.
                if (d.Rabbit.Outfit != last) seen.Add((Time.time, last = d.Rabbit.Outfit));
            }
            return seen;
        }

        // The stage from x 0 to 100 below y -120, with the diploma on the ground at x 40.
        private static OneShotDirector StageScene()
        {
            // The abyss anchor at -10 and the trophy at 101 frame the stage. The floor, centred at
            // 50 and 120 wide, spans x -10 to 110 with its top at y -125. The ledge spans x 43 to
            // 47 with its top at y -10, for the fall in O04.
            Anchor("TRG_AbyssReached", -10f);
            Anchor("Trophy Trip", 101f);
            Anchor("Diploma", 40f);
            Box("Stage Floor", new Vector2(50f, -125.5f), new Vector2(120f, 1f));
            Box("Ledge", new Vector2(45f, -10.5f), new Vector2(4f, 1f));
            OneShotDirector d = OneShotScene();
            // One frame lets the director's first update run before a test reads its state.
            Engine.Frame();
            return d;
        }

        [Fact]
        public void O04_Outfits()
        {
            OneShotDirector d = StageScene();
            var stages = Object.FindAnyObjectByType<StageRuntimeController>();
            Assert.Equal("kinder", d.Rabbit.Outfit);
            // Kindergarten comes last so that she is back in "kinder" before the stage part of the
            // test begins.
            foreach (var (stage, outfit) in new[] { (StageId.PrimarySchool, "primary"), (StageId.MiddleSchool, "middle"),
                         (StageId.HighSchool, "high"), (StageId.CollegeLost, "college"), (StageId.Kindergarten, "kinder") })
            {
                stages.ApplyStage(Profile(stage));
                Engine.Frame();
                Assert.Equal(outfit, d.Rabbit.Outfit);
            }

            // On the stage the eight lives take turns in order, every 2.6 s at its start, quickening
            // to every ~0.27 s near the trophy.
            Her().transform.position = new Vector3(3f, -124.1f, 0f);
            // At x 3, near the start of the stage, changes come every 2.6 s. Six seconds therefore
            // hold three of them, at t, t+2.6 and t+5.2: painter, lawyer, teacher.
            var slow = Changes(d, 6f);
            Assert.Equal(new[] { "life_painter", "life_lawyer", "life_teacher" }, slow.Select(c => c.outfit));
            // The precision of 1 compares the spacing to one decimal place.
            Assert.Equal(2.6f, slow[1].at - slow[0].at, 1);
            Assert.Contains("shutter", Sounds());
            Her().transform.position = new Vector3(95f, -124.1f, 0f);
            // At x 95, six units short of the trophy at 101, the spacing should have shrunk to
            // roughly 0.27 s.
            var fast = Changes(d, 4f);
            Assert.InRange(fast[^1].at - fast[^2].at, 0.2f, 0.35f);
            var lives = new[] { "life_doctor", "life_painter", "life_lawyer", "life_teacher", "life_photo", "life_engineer", "life_actor", "life_designer" };
            List<string> all = slow.Concat(fast).Select(c => c.outfit).ToList();
            // More than nine changes in all means the cycle has gone past a full lap of eight, so
            // the wrap-around is tested.
            Assert.True(all.Count > 9);
            // Each outfit must be the one after the previous one in the list of eight, wrapping
            // modulo 8. For example, designer at index 7 is followed by doctor at index 0. Because
            // this holds across the slow and fast runs, the cycle carries on from teacher instead
            // of starting over.
            for (int i = 1; i < all.Count; i++)
                Assert.Equal(lives[(System.Array.IndexOf(lives, all[i - 1]) + 1) % 8], all[i]);

            // Off the stage she is back in her outfit.
            Put(30f, 0.8f);
            Assert.Equal("kinder", d.Rabbit.Outfit);

            // Passing the diploma's x in a fall does not dress her; reaching it on the ground does.
            Put(45f, -9.2f);
            Engine.Frames(10);
            Assert.Equal("kinder", d.Rabbit.Outfit);
            // At x 39.6 on the ground she is within reach of the diploma at 40. It is then gone
            // from the scene, and the transform sound has played.
            Put(39.6f, 0.8f);
            Assert.Equal("gown", d.Rabbit.Outfit);
            Assert.False(GameObject.Find("Diploma") != null);
            Assert.Contains("transform", Sounds());
        }

        [Fact]
        public void GownOutlastsLaterStagesAndTheStageCostumes()
        {
            OneShotDirector d = StageScene();
            Put(40f, 0.8f);
            var stages = Object.FindAnyObjectByType<StageRuntimeController>();
            // Graduation and then HighSchool are applied after the gown. Neither replaces it, and
            // it also comes back after she leaves the stage floor.
            stages.ApplyStage(Profile(StageId.Graduation));
            stages.ApplyStage(Profile(StageId.HighSchool));
            Engine.Frame();
            Assert.Equal("gown", d.Rabbit.Outfit);
            // On the stage floor, y -124.1, the life costumes still override the gown.
            Put(50f, -124.1f);
            Assert.StartsWith("life_", d.Rabbit.Outfit);
            Put(50f, 0.8f);
            Assert.Equal("gown", d.Rabbit.Outfit);
        }

        // Three trips on her way: a plain one, the homework and the trophy.
        private OneShotDirector TripScene()
        {
            // The three trips stand at x 6, 18 and 32, on the ground and each with a
            // TripTrigger2D. With the opening skipped and D held, she runs right into them in
            // order.
            Anchor("CUE_KinderOutdoor", -5f);
            foreach (var (name, x) in new[] { ("Rock", 6f), ("Homework Trip", 18f), ("Trophy Trip", 32f) })
                Box(name, new Vector2(x, 0.8f), new Vector2(0.6f, 1.6f), true).AddComponent<TripTrigger2D>();
            OneShotDirector d = OneShotScene();
            SkipOpening(d);
            keyboard.SetKey(Key.D, true);
            return d;
        }

        /// <summary>
        /// The paper storm is counted as the RectTransforms named "Paper" anywhere under the story
        /// object.
        /// </summary>
        private static int Papers(OneShotDirector d)
            => d.Story.GetComponentsInChildren<RectTransform>().Count(r => r.name == "Paper");

        private static void RunTo(float x)
        {
            // The 1200-frame cap, 20 s at 60 frames a second, ends the loop even if she never
            // reaches x.
            for (int i = 0; i < 1200 && Her().transform.position.x < x; i++) Engine.Frame();
        }

        [Fact]
        public void O05_KnockdownReactions()
        {
            OneShotDirector d = TripScene();
            var input = Her().GetComponent<PlayerInputRouter>();
            AudioSource sfx = d.Rabbit.GetComponent<AudioSource>();

            // Elsewhere: a thump, pitched up.
            RunTo(5.5f);
            Engine.Frames(3);
            Assert.Equal(("thump", 1.4f), (sfx.OneShots[^1].clip.name, sfx.OneShots[^1].pitch));
            Assert.Equal(0, Papers(d));

            // Near the homework: a storm of paper.
            RunTo(17.5f);
            Engine.Frames(3);
            // The trip near the homework spawns exactly 120 papers and ends on the paper sound,
            // but input stays enabled.
            Assert.Equal(120, Papers(d));
            Assert.Equal("paper", Sounds()[^1]);
            Assert.True(input.GameplayInputEnabled);

            // Near the trophy: the music and ambience cut, black, she lies down without input...
            Assert.Equal("music_childhood", d.Music.Playing);
            // Near the trophy at 32 the music stops at once, the fade is fully black, input is
            // off, she lies in the "down" pose and auto-run weight is 0. After 3.2 s more,
            // AmbienceMute has gone from 0 to 1.
            RunTo(31.5f);
            Seconds(0.2f);
            Assert.Equal("(silence)", d.Music.Playing);
            Assert.Equal(0f, d.Mood.AmbienceMute);
            Assert.Equal(1f, d.Story.FadeAlpha, 2);
            Assert.False(input.GameplayInputEnabled);
            Assert.Equal("down", d.Rabbit.ForcedPose);
            Assert.Equal(0f, Her().AutoRunWeight);
            Seconds(3.2f);
            Assert.Equal(1f, d.Mood.AmbienceMute);

            // ...then the light returns, input comes back and the run eases in over 1.5 s.
            Seconds(4.5f);
            Assert.True(input.GameplayInputEnabled);
            Assert.Null(d.Rabbit.ForcedPose);
            Assert.Equal(0f, d.Story.FadeAlpha, 2);
            // At 0.75 s into the 1.5 s ease the weight lies between 0.2 and 0.9. After 1.75 s it
            // is a full 1, and no owner holds auto-run. The music stays silent.
            Seconds(0.75f);
            Assert.InRange(Her().AutoRunWeight, 0.2f, 0.9f);
            Seconds(1f);
            Assert.Equal(1f, Her().AutoRunWeight);
            Assert.Null(Her().AutoRunOwner);
            Assert.Equal("(silence)", d.Music.Playing);
        }

        [Fact]
        public void TrophyFallComesOnlyOnce()
        {
            OneShotDirector d = TripScene();
            var knockdown = Her().GetComponent<PlayerKnockdownController>();
            RunTo(31.5f);
            // After the first trophy reaction has fully played out, D is released and she is
            // placed past the trophy. A forced knockdown then gives only the plain thump, with no
            // blackout and no loss of input.
            Seconds(10f);
            keyboard.SetKey(Key.D, false);
            Put(33f, 0.8f);
            Assert.True(knockdown.TryKnockdown());
            Engine.Frame();
            Assert.Equal("thump", Sounds()[^1]);
            Assert.True(Her().GetComponent<PlayerInputRouter>().GameplayInputEnabled);
            Assert.Equal(0f, d.Story.FadeAlpha, 2);
        }

        [Fact]
        public void O06_MemoryReactions()
        {
            // The abyss anchor is at 10 and the create start at 40. The floor spans x 10 to 30
            // below, with its top at -125. The chime fragment, at 25 above ground, lies past the
            // abyss but not on the stage.
            Anchor("TRG_AbyssReached", 10f);
            Anchor("TRG_CreateStart", 40f);
            Box("Stage Floor", new Vector2(20f, -125.5f), new Vector2(20f, 1f));
            Fragment("Chime", 25f, 0.8f);
            Fragment("Stage", 15f, -124.2f);
            MemoryFragment2D old = Fragment("Old: Desk", 45f, 0.8f, sprite: true);
            OneShotDirector d = OneShotScene();
            Engine.Frames(2);

            // Elsewhere (here past the abyss, but above the stage): one of five chimes and sparks.
            ParticleRig rig = d.Mood.GetComponentInChildren<ParticleRig>();
            // The counts are taken as baselines so that the reactions are checked as increments:
            // 25 sparks for the chime and 12 confetti on the stage.
            int sparks = Particles(rig, "sparks"), confetti = Particles(rig, "confetti");
            Put(25f, 0.8f);
            Engine.Frame();
            Assert.Matches("^chime_[0-4]$", Sounds()[^1]);
            Assert.Equal(sparks + 25, Particles(rig, "sparks"));

            // On the stage below the abyss: a shutter and confetti.
            Put(15f, -124.1f);
            Engine.Frame();
            Assert.Equal("shutter", Sounds()[^1]);
            Assert.Equal(confetti + 12, Particles(rig, "confetti"));
            Seconds(2f);

            // Past the create start: a flourish that holds her wide and flashes; "Old:" folds away.
            sparks = Particles(rig, "sparks");
            // The fragment at 45 lies past the create start. Transform must be among the last two
            // sounds, because the flourish may play more than one.
            Put(45f, 0.8f);
            Engine.Frame();
            Assert.Contains("transform", Sounds().TakeLast(2));
            Assert.True(Particles(rig, "sparks") >= sparks + 45);
            Assert.Equal("wide", d.Rabbit.ForcedPose);
            Assert.True(d.Mood.ExposureOverride > 0.3f);
            // The "Old:" desk shrinks over about a second. At 0.4 s its x scale lies between 0.1
            // and 0.9, by 1 s it is deactivated, and by 2 s the exposure override is back to 0.
            Seconds(0.4f);
            Assert.InRange(old.transform.localScale.x, 0.1f, 0.9f);
            Seconds(0.6f);
            Assert.False(old.gameObject.activeSelf);
            Seconds(1f);
            Assert.Equal(0f, d.Mood.ExposureOverride);
        }

        [Fact]
        public void CreateStretchWinsOverTheStageAndOnlyOldSpritesFold()
        {
            Anchor("TRG_AbyssReached", 10f);
            Anchor("TRG_CreateStart", 40f);
            // The floor spans x 35 to 65. Both fragments lie below the stage and past the create
            // start at 40, where the create reaction must win over the shutter.
            Anchor("Trophy Trip", 30f);
            Box("Deep Floor", new Vector2(50f, -125.5f), new Vector2(30f, 1f));
            MemoryFragment2D deep = Fragment("Deep", 45f, -124.2f, sprite: true);
            MemoryFragment2D bare = Fragment("Old: Bare", 55f, -124.2f);
            OneShotDirector d = OneShotScene();
            Engine.Frames(2);
            Put(45f, -124.1f);
            Engine.Frame();
            Assert.Contains("transform", Sounds().TakeLast(2));
            Assert.DoesNotContain("shutter", Sounds());
            Seconds(2f);
            Put(55f, -124.1f);
            Seconds(1f);
            Assert.Equal(2, Sounds().Count(s => s == "transform"));
            // Deep has a sprite but no "Old:" prefix, and Bare has the prefix but no sprite.
            // Neither folds.
            Assert.True(deep.gameObject.activeSelf && bare.gameObject.activeSelf);
            // The wide pose is only for the first.
            Assert.NotEqual("wide", d.Rabbit.ForcedPose);
        }

        /// <summary>
        /// Makes a GameObject named after T under root at world position (x, 1) and sets T's fields
        /// from the name and value pairs in fields.
        /// </summary>
        private static GameObject Performer<T>(Transform root, float x, params object[] fields) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(root, false);
            go.transform.position = new Vector3(x, 1f, 0f);
            go.Add<T>(fields);
            return go;
        }

        [Fact]
        public void O13_Performance()
        {
            Transform root = new GameObject(RabbitPerformanceResolver.RootName).transform;
            Performer<RabbitPerformanceTrigger2D>(root, 5f, "performance", "Happy");
            Performer<RabbitPerformanceTrigger2D>(root, 15f, "performance", "Tired");
            Performer<RabbitPerformanceTrigger2D>(root, 15f, "performance", "Sprint");
            Performer<RabbitPerformanceTrigger2D>(root, 60f, "performance", "Timid");
            // Amazed covers x 20 to 40 and Frown covers 28 to 32. LookDown covers 35 to 65 with
            // priority 1.
            Performer<RabbitPerformanceZone2D>(root, 30f, "performance", "Amazed", "size", new Vector2(20f, 10f));
            Performer<RabbitPerformanceZone2D>(root, 30f, "performance", "Frown", "size", new Vector2(4f, 10f));
            Performer<RabbitPerformanceZone2D>(root, 50f, "performance", "LookDown", "size", new Vector2(30f, 10f), "priority", 1);
            OneShotDirector d = OneShotScene();
            // No trigger behind her; the last one behind her (the later of two at one x); inside
            // zones the higher priority, then the smaller; zones before triggers.
            foreach (var (x, expected) in new[] { (2f, "Normal"), (8f, "Happy"), (16f, "Sprint"), (22f, "Amazed"),
                         (30f, "Frown"), (38f, "LookDown"), (62f, "LookDown"), (70f, "Timid") })
            {
                Put(x, 0.8f);
                Assert.Equal(expected, d.Rabbit.Performance);
            }

            // A scene with none of these falls back to the legacy cues, and looks down in a fall.
            Engine.NewScene();
            // The falling zone spans x 190 to 210 and y -35 to -5, so the point (200, -10) lies
            // inside it.
            Box("ZONE_Falling", new Vector2(200f, -20f), new Vector2(20f, 30f), true);
            d = OneShotScene();
            foreach (var (x, y, feeling) in new[] { (30f, 0.8f, RabbitSprite.Feeling.Normal), (60f, 0.8f, RabbitSprite.Feeling.Happy),
                         (92f, 0.8f, RabbitSprite.Feeling.Normal), (115f, 0.8f, RabbitSprite.Feeling.Happy),
                         (445f, 0.8f, RabbitSprite.Feeling.Frown),
                         (200f, -10f, RabbitSprite.Feeling.LookDown) })
            {
                Put(x, y);
                Assert.Equal(feeling, d.Rabbit.Emotion);
            }
        }

        [Fact]
        public void PerformanceSkipsDisabledMarkersAndEmptyNames()
        {
            // The root's name is not RabbitPerformanceResolver.RootName, yet these markers are
            // still read.
            Transform root = new GameObject("Markers").transform;
            Performer<RabbitPerformanceTrigger2D>(root, 5f, "performance", "Happy");
            Performer<RabbitPerformanceTrigger2D>(root, 10f, "performance", "");
            Performer<RabbitPerformanceZone2D>(root, 20f, "performance", "Frown", "size", new Vector2(4f, 10f), "priority", 5)
                .GetComponent<RabbitPerformanceZone2D>().enabled = false;
            GameObject off = Performer<RabbitPerformanceTrigger2D>(root, 11f, "performance", "Tired");
            off.SetActive(false);
            OneShotDirector d = OneShotScene();
            // At 12 the markers behind her are Happy at 5, the empty name at 10 and Tired at 11,
            // which is inactive. The expected result is Normal, not Happy or Tired.
            Put(12f, 0.8f);
            Assert.Equal("Normal", d.Rabbit.Performance);
            // The disabled Frown zone is ignored even with priority 5.
            Put(20f, 0.8f);
            Assert.Equal("Normal", d.Rabbit.Performance);

            // Authored content, even all inactive, keeps the legacy cues out (they say Happy at 60).
            Engine.NewScene();
            Performer<RabbitPerformanceTrigger2D>(new GameObject("Hidden").transform, 5f, "performance", "Timid")
                .SetActive(false);
            // Only an inactive trigger exists, yet at 60, where the legacy cues would give Happy,
            // the performance stays Normal.
            d = OneShotScene();
            Put(60f, 0.8f);
            Assert.Equal("Normal", d.Rabbit.Performance);
        }

        [Fact]
        public void O20_EndMenu()
        {
            // Registering the builder is what lets Enter rebuild the scene later.
            SceneManager.Register("FlowSpine_OneShot", Program.BuildScene);
            SceneManager.Start("FlowSpine_OneShot");
            Keyboard keys = InputSystem.AddDevice<Keyboard>();
            OneShotDirector d = OneShotDirector.Instance;
            // A zero fade lets Play finish within the five frames that follow it.
            var ending = new GameObject("Ending").Add<GraduationSequence>("fadeDuration", 0f);
            Engine.Frames(5);

            // Before the ending has finished a key does nothing.
            keys.SetKey(Key.Space, true);
            Engine.Frames(2);
            keys.SetKey(Key.Space, false);
            Assert.Null(GameObject.Find("OneShot Menu"));

            ending.Play();
            Engine.Frames(5);
            Assert.True(ending.Finished);
            keys.SetKey(Key.Space, true);
            Engine.Frame();
            GameObject menu = GameObject.Find("OneShot Menu");
            Assert.NotNull(menu);
            // 2.6 s is enough for the menu to finish fading in.
            Seconds(2.6f);
            Assert.Equal(1f, menu.GetComponentInChildren<CanvasGroup>().alpha);

            // Enter: the scene is built again from its registered builder.
            Her().transform.position = new Vector3(50f, 0.8f, 0f);
            keys.SetKey(Key.Enter, true);
            Engine.Frame();
            // Both objects compare equal to null because they were destroyed with the old scene. A
            // new director has replaced the old one, and only one of them is active.
            Assert.True(menu == null && d == null);
            Assert.NotNull(OneShotDirector.Instance);
            Assert.Null(GameObject.Find("OneShot Menu"));
            Assert.Null(GameObject.Find("Ending"));
            Assert.Equal(0f, Her().transform.position.x, 2);
            Assert.Single(Object.FindObjectsByType<OneShotDirector>(FindObjectsInactive.Exclude));
        }
    }
}
