using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace GiftForPlayerOne.Tests
{
    public sealed class OneShotAssetTests : SceneTest
    {
        // ---- the scene and what it shows ----

        /// <summary>The example's scene, with a test's own objects placed before the director wakes and finds them.</summary>
        private static OneShotDirector Director(Action scene = null)
        {
            Player();
            scene?.Invoke();
            new GameObject("OneShot").AddComponent<OneShotDirector>();
            return OneShotDirector.Instance;
        }

        private static int FrameOf(Sprite s) => (int)(s.rect.x / s.rect.width);

        /// <summary>What Debug printed while the action ran.</summary>
        private static string Logged(Action act)
        {
            TextWriter was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); } finally { Console.SetOut(was); }
            return log.ToString();
        }

        // ---- O07 ----

        [Fact]
        public void O07_Pencil()
        {
            PaceCompanion pencil = null;
            var director = Director(() => pencil = new GameObject("Pencil (pickup)")
                .Add<PaceCompanion>("player", Her().transform, "release", PaceCompanion.Release.Lead, "releaseX", 5f));
            SkipOpening(director);
            Press(Key.D);
            Until(() => pencil.Carried, 3f);
            Assert.Null(GameObject.Find("Pencil (behind her ear)"));
            Engine.Frame();

            // Caught: a sparkle, sparks where it was, and one copy of it behind her ear.
            Assert.Contains("sparkle", Sounds());
            Assert.True(Particles(director.Mood.GetComponentInChildren<ParticleRig>(), "sparks") >= 40);
            var ear = GameObject.Find("Pencil (behind her ear)");
            Assert.Same(Her().transform, ear.transform.parent);
            var sprite = ear.GetComponent<SpriteRenderer>();
            Assert.Equal("prop_pencil_giant", sprite.sprite.name);
            Assert.Equal(21, sprite.sortingOrder);
            Assert.Equal(new Vector3(0.32f, 1.62f, -0.03f), ear.transform.localPosition);

            // It turns with her.
            keyboard.SetKey(Key.D, false);
            Press(Key.A);
            Seconds(0.3f);
            Assert.True(sprite.flipX);
            Assert.Equal(-0.32f, ear.transform.localPosition.x);
            Assert.Single(Sounds(), "sparkle");
        }

        // ---- O12 ----

        [Fact]
        public void O12_RabbitSprite()
        {
            PlayerMotor2D motor = Player();
            motor.AutoRunWeight = 0f;
            var rabbit = motor.gameObject.Add<RabbitSprite>("startOutfit", "primary");
            rabbit.Init(motor);
            var dust = new GameObject("Dust").AddComponent<ParticleRig>();
            rabbit.Weather = dust;
            var body = GameObject.Find("RabbitSprite").GetComponent<SpriteRenderer>();
            Seconds(1f);
            Assert.Equal("rabbit_primary", body.sprite.texture.name);
            Assert.Contains(FrameOf(body.sprite), new[] { 0, 1 });

            // Running: the Run clip's frames 2-7 advance, with a step sound on its step frames.
            Press(Key.D);
            var frames = new HashSet<int>();
            for (int i = 0; i < 60; i++) { Engine.Frame(); frames.Add(FrameOf(body.sprite)); }
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, frames.OrderBy(f => f));
            Assert.Equal(new[] { "step_0", "step_1", "step_2" }, Sounds().Where(n => n.StartsWith("step")).Distinct().OrderBy(n => n));
            Assert.False(body.flipX);

            // A jump: its sound and the Jump frame on the way up, then the landing sound and dust.
            int lands = Played("land"), motes = Particles(dust, "motes");
            Press(Key.Space);
            Release(Key.Space);
            Assert.Equal("jump", Sounds().Last());
            Assert.Equal(8, FrameOf(body.sprite));
            Until(() => Played("land") > lands, 2f);
            Assert.Equal(motes + 4, Particles(dust, "motes"));

            // A held pose plays its own frames for its time (the wave is 44, 45), then the run again.
            rabbit.HoldPose("wave", 1f);
            frames.Clear();
            for (int i = 0; i < 50; i++) { Engine.Frame(); frames.Add(FrameOf(body.sprite)); }
            Assert.Equal(new[] { 44, 45 }, frames.OrderBy(f => f));
            Seconds(0.3f);
            Assert.InRange(FrameOf(body.sprite), 2, 7);

            // An outfit only swaps the sheet; lying down shows the Down frame; running left flips her.
            rabbit.SetOutfit("gown");
            rabbit.ForcedPose = "down";
            keyboard.SetKey(Key.D, false);
            Press(Key.A);
            Seconds(0.2f);
            Assert.Equal("rabbit_gown", body.sprite.texture.name);
            Assert.Equal(10, FrameOf(body.sprite));
            Assert.True(body.flipX);
        }

        // ---- O14 ----

        /// <summary>A bare flock after the one given, in a new scene, trailing a kinematic lead.</summary>
        private static PaperFlock Flock(out Rigidbody2D lead, bool lively = false, int joined = 0)
        {
            Engine.NewScene();
            UnityEngine.Random.InitState(7);
            lead = new GameObject("Lead").AddComponent<Rigidbody2D>();
            lead.bodyType = RigidbodyType2D.Kinematic;
            var flock = new GameObject("Flock").AddComponent<PaperFlock>();
            flock.Init(lead.transform);
            flock.Lively = lively;
            for (int i = 0; i < joined; i++) flock.Join(Vector3.zero);
            return flock;
        }

        private static IEnumerable<Transform> Birds(PaperFlock flock) => flock.transform.Cast<Transform>().Where(t => t.name == "Paper Bird (flock)");

        [Fact]
        public void O14_PaperFlock()
        {
            // The director's plan: one bird from the evening cue on; lively in the ascent zone.
            var director = Director(() =>
            {
                Anchor("CUE_PrimaryEvening", -5f);
                Box("ZONE_AscendingWrap", new Vector2(0f, 5f), new Vector2(20f, 20f), true);
            });
            Seconds(0.5f);
            Assert.Equal(1, director.Flock.Count);
            Assert.StartsWith("prop_bird_", Birds(director.Flock).Single().GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(director.Flock.Lively);

            // Topped up one bird at a time toward the target, trimmed when it drops.
            var flock = Flock(out Rigidbody2D lead);
            flock.Target = 3;
            Seconds(0.2f);
            Assert.True(flock.Count <= 1);
            Seconds(1f);
            Assert.Equal(3, flock.Count);
            flock.Target = 1;
            Seconds(0.1f);
            Assert.Equal(1, flock.Count);
            Seconds(3f);
            Assert.Single(Birds(flock));

            // Joined birds trail behind her; circling, they come round ahead of her.
            flock = Flock(out lead, joined: 3);
            Assert.Equal(3, flock.Count);
            Seconds(1.5f);
            Assert.All(Birds(flock), b => Assert.True(b.position.x < -0.5f));
            flock.CircleAll(3f);
            var ahead = new HashSet<Transform>();
            for (int i = 0; i < 120; i++) { Engine.Frame(); ahead.UnionWith(Birds(flock).Where(b => b.position.x > 0.5f)); }
            Assert.Equal(3, ahead.Count);

            // Scattered, they all leave: up and gone.
            flock.ScatterAll();
            Assert.Equal(0, flock.Count);
            Seconds(1f);
            Assert.All(Birds(flock), b => Assert.True(b.position.y > 5f));
            Seconds(2.5f);
            Assert.Empty(Birds(flock));

            // Lively, they lift out of the way of a rising player.
            float Lift(bool lively)
            {
                flock = Flock(out lead, lively, joined: 4);
                lead.linearVelocity = new Vector2(0f, 6f);
                Seconds(1f);
                return Birds(flock).Average(b => b.position.y) - lead.position.y;
            }
            Assert.True(Lift(true) > Lift(false) + 1f);
        }

        // ---- O15 ----

        [Fact]
        public void O15_Companion()
        {
            var director = Director(() =>
            {
                Anchor("CUE_CompanionMeet", 30f);
                Anchor("CUE_CompanionSlow", 45f);
                Anchor("CUE_CompanionWave", 51f);
            });
            CompanionActor companion = director.Companion;
            var look = companion.GetComponent<SpriteRenderer>();
            SkipOpening(director);
            Assert.Equal("Waiting", companion.StateName);
            Assert.Equal(new Vector3(30f, 0f, 0.35f), companion.transform.position);
            Assert.Equal("rabbit_companion", look.sprite.texture.name);

            // He walks on once she comes near, and turns to her when she reaches him: she stops and smiles.
            keyboard.SetKey(Key.D, true);
            Until(() => companion.StateName == "Walking", 3f);
            Until(() => companion.Met, 10f);
            Assert.True(companion.transform.position.x > 31f);
            Engine.Frame();
            Assert.Equal("Meeting", companion.StateName);
            Assert.True(look.flipX);
            Assert.Equal(43, FrameOf(look.sprite));
            Assert.Equal("smile", director.Rabbit.ForcedPose);
            Assert.Contains("chime_2", Sounds());
            float x = Her().transform.position.x;
            Seconds(1f);
            Assert.Equal(x, Her().transform.position.x, 1);

            // Then they run together; at the wave mark he stops, waves and fades out.
            Until(() => companion.StateName == "Running", 2f);
            Until(() => companion.Waved, 5f);
            Engine.Frame();
            Assert.Equal(44, FrameOf(look.sprite));
            Until(() => companion.Gone, 3f);
            Assert.Equal(0f, look.color.a);
            Assert.Equal(0f, companion.GetComponentInChildren<Light>().intensity);

            // After it, she stops and looks back for her farewell, then runs on.
            Assert.False(director.CompanionFarewellDone);
            Until(() => director.Rabbit.ForcedPose == "lookback", 3f);
            Assert.Contains("breath_in", Sounds());
            Until(() => director.CompanionFarewellDone, 8f);
        }

        // ---- O16 ----

        /// <summary>A folk capsule as the scene holds it: a mesh, and a lit material with its colour.</summary>
        private static GameObject Figure(Vector3 at, string hex, string mesh = "Capsule", string name = "Figure")
        {
            var go = new GameObject(name) { transform = { position = at, localScale = new Vector3(0.5f, 0.9f, 0.5f) } };
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = mesh };
            var look = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            look.SetColor("_BaseColor", Mood.Hex(hex));
            go.AddComponent<MeshRenderer>().sharedMaterial = look;
            return go;
        }

        [Fact]
        public void O16_NpcDressing()
        {
            GameObject ghost = null, walker = null, cube = null, statue = null;
            var director = Director(() =>
            {
                ghost = Figure(new Vector3(20f, 0.9f, 2f), "#B8BCC4");
                walker = Figure(new Vector3(30f, 0.9f, 0f), "#C08050");
                cube = Figure(new Vector3(40f, 0.9f, 0f), "#C08050", "Cube");
                statue = Figure(new Vector3(50f, 0.9f, 0f), "#C08050", name: "Statue");
            });

            // Only the capsules named Figure are dressed: the capsule hidden, a pixel figure at its feet.
            Assert.Equal(2, director.DressedNpcs);
            Assert.False(ghost.GetComponent<MeshRenderer>().enabled);
            Assert.True(cube.GetComponent<MeshRenderer>().enabled);
            Assert.All(new[] { cube, statue }, g => Assert.Null(g.transform.Find(NpcDresser.ChildName)));
            Transform pale = ghost.transform.Find(NpcDresser.ChildName);
            var paleLook = pale.GetComponent<SpriteRenderer>();
            Assert.Equal("npc_rabbit_faceless", paleLook.sprite.texture.name);
            Assert.Equal(0.55f, paleLook.color.a);
            Assert.Equal(5, paleLook.sortingOrder);
            Assert.Equal(new Vector3(20f, 0f, 2f), pale.position);
            Assert.Equal(1.125f, pale.lossyScale.y, 3);

            // The same figure always gets the same animal and phase, which sets the way it faces at rest;
            // walking plays frames 2-5 facing the way it goes.
            Transform figure = walker.transform.Find(NpcDresser.ChildName);
            var look = figure.GetComponent<SpriteRenderer>();
            Assert.Equal("npc_bear", look.sprite.texture.name);
            Assert.Equal(15, look.sortingOrder);
            Engine.Frame();
            Assert.Equal((false, true), (paleLook.flipX, look.flipX));
            walker.transform.position += Vector3.right;
            Engine.Frame();
            Assert.False(look.flipX);
            var frames = new HashSet<int>();
            for (int i = 0; i < 60; i++)
            {
                walker.transform.position += Vector3.left * 2f / 60f;
                walker.transform.rotation = Quaternion.Euler(0f, 0f, 10f);
                Engine.Frame();
                frames.Add(FrameOf(look.sprite));
            }
            Assert.Equal(new[] { 2, 3, 4, 5 }, frames.Where(f => f > 1).OrderBy(f => f));
            Assert.True(look.flipX);
            Assert.Equal(Quaternion.identity, figure.rotation);
            frames.Clear();
            for (int i = 0; i < 120; i++) { Engine.Frame(); frames.Add(FrameOf(look.sprite)); }
            Assert.Equal(new[] { 0, 1 }, frames.Where(f => f < 2).OrderBy(f => f));
            Assert.True(look.flipX);

            // Dressing again dresses no one twice.
            Assert.Equal(0, NpcDresser.DressAll(OneShotAssets.DepthLitSpriteMaterial));
        }

        // ---- O17 ----

        [Fact]
        public void O17_Backdrops()
        {
            Director(() => Anchor("TRG_PrimarySchoolStart", 150f));
            Transform root = GameObject.Find(BackdropPainter.RootName).transform;
            Assert.Equal(31, root.childCount);

            // A layer spans its chapter, pushed back to its distance and scaled to keep its size.
            Transform clouds = root.Find("Backdrop clouds 57-150");
            float scale = (62f + 22f) / (11.4f + 22f);
            Assert.Equal(new Vector3(57f, 4f + 1.5f * scale, 62f), clouds.position);
            Assert.Equal(scale, clouds.localScale.x, 4);
            var sky = clouds.GetComponent<SpriteRenderer>();
            Assert.Equal(SpriteDrawMode.Tiled, sky.drawMode);
            Assert.Equal(93f, sky.size.x * scale, 3);
            Assert.Equal(0.95f, sky.color.a);

            // Sky takes the plain family, the rest the lit one, each in its background band.
            Assert.Same(OneShotAssets.ForDepth(OneShotAssets.BakedMaterial, 62f), sky.sharedMaterial);
            var trees = root.Find("Backdrop trees 57-150").GetComponent<SpriteRenderer>();
            Assert.Same(OneShotAssets.ForDepth(OneShotAssets.DepthLitMaterial, 14f), trees.sharedMaterial);
            Assert.Equal(14f, trees.transform.position.z);
            Assert.Equal(Mood.Hex("#7FB86A"), trees.color);

            // The night stretch hangs around the low eye line, far below.
            Transform stars = root.Find("Backdrop stars 1272-1608");
            Assert.Equal(-126f - (72f + 22f) / (11.8f + 22f), stars.position.y, 3);
        }

        // ---- O18 ----

        [Fact]
        public void O18_Weather()
        {
            var view = new GameObject("Main Camera") { tag = "MainCamera", transform = { position = new Vector3(10f, 3f, -20f) } };
            view.AddComponent<Camera>();
            var rig = new GameObject("Weather").AddComponent<ParticleRig>();

            // A mood's weights set each kind's rate (rain falls at 260 a second); none and below none emit nothing.
            rig.SetWeights(new Mood { rain = 1f, petals = 0.5f, leaves = -2f });
            Seconds(1f);
            Assert.InRange(Particles(rig, "rain"), 250, 262);
            Assert.InRange(Particles(rig, "petals"), 12, 14);
            Assert.Equal(0, Particles(rig, "leaves"));
            Assert.Equal(0, Particles(rig, "motes"));
            var rain = rig.transform.Find("Weather rain");
            Assert.Equal("fx_rain", rain.GetComponent<ParticleSystemRenderer>().sharedMaterial.mainTexture.name);
            Assert.Equal(ParticleSystemRenderMode.Stretch, rain.GetComponent<ParticleSystemRenderer>().renderMode);

            // Bursts add their count at once; the emitters follow the camera.
            rig.Burst("confetti", new Vector3(3f, 1f, 0f), 30);
            rig.Burst("hail", Vector3.zero, 30);
            Assert.Equal(30, Particles(rig, "confetti"));
            Assert.Equal(new Vector3(10f, 2f, 0f), rig.transform.position);
            rig.SetWeights(new Mood());
            Seconds(2f);
            Assert.Equal(0, Particles(rig, "rain"));
        }

        // ---- O19 ----

        [Fact]
        public void O19_CreditsParade()
        {
            var panel = (RectTransform)new GameObject("CreditsPanel", typeof(RectTransform)).transform;
            new GameObject("OneShot").AddComponent<CreditsCast>();
            var ending = new GameObject("Ending").Add<GraduationSequence>();
            IEnumerable<RectTransform> Walkers() => panel.Cast<RectTransform>();
            Seconds(5f);
            Assert.Empty(Walkers());

            // Four seconds into the ending the first group walks in from the left, one behind another.
            ending.PlayEnding();
            Seconds(3.9f);
            Assert.Empty(Walkers());
            Seconds(0.2f);
            Assert.Equal(new[] { "npc_rabbit", "npc_bear", "npc_cat", "npc_dog" }, Walkers().Select(w => w.name));
            RectTransform first = Walkers().First();
            var image = first.GetComponent<Image>();
            Assert.Equal(Mood.Hex("#F28DA2"), image.color);
            Assert.Equal(new Vector2(120f, 150f), first.sizeDelta);
            Assert.Equal(new Vector2(0.5f, 0f), first.pivot);
            float x = first.anchoredPosition.x;
            Assert.True(x > -230f && x < -200f);
            var frames = new HashSet<int>();
            for (int i = 0; i < 60; i++) { Engine.Frame(); frames.Add(FrameOf(image.sprite)); }
            Assert.Equal(new[] { 2, 3, 4, 5 }, frames.OrderBy(f => f));
            Assert.Equal(x + 170f, first.anchoredPosition.x, 0);

            // Then the faceless rabbit, the dark crowd, the dogs, and last her own stages, youngest last;
            // each walker is gone once past the right edge.
            Seconds(28f);
            Assert.Equal(new[] { "rabbit_college", "rabbit_high", "rabbit_middle", "rabbit_primary", "rabbit_kinder" }, Walkers().Select(w => w.name));
            Assert.Equal(new[] { 280f, 280f, 280f, 280f, 240f }, Walkers().Select(w => w.sizeDelta.y));
            Seconds(25f);
            Assert.Empty(Walkers());
        }

        // ---- O31 ----

        private static SpriteRenderer Drawn(string name, Vector3 at, Material material)
        {
            var look = new GameObject(name) { transform = { position = at } }.AddComponent<SpriteRenderer>();
            look.sharedMaterial = material;
            return look;
        }

        [Fact]
        public void O31_Assets()
        {
            // Rabbit sheets are cut by the production layout (46 frames of 64 px, feet on the 8 px line), once.
            Sprite[] rabbit = OneShotAssets.Sheet("rabbit_kinder");
            Assert.Equal(46, rabbit.Length);
            Assert.Equal(new Rect(64 * 45, 0, 64, 64), rabbit[45].rect);
            Assert.Equal(new Vector2(32f, 8f), rabbit[0].pivot);
            Assert.Equal(20f, rabbit[0].pixelsPerUnit);
            Assert.Equal(FilterMode.Point, rabbit[0].texture.filterMode);
            Assert.Same(rabbit, OneShotAssets.Sheet("rabbit_kinder"));
            // Other sheets in 32x40 frames standing on their bottom edge; singles and clips by name.
            Sprite[] cat = OneShotAssets.Sheet("npc_cat");
            Assert.Equal(6, cat.Length);
            Assert.Equal(new Rect(160, 0, 32, 40), cat[5].rect);
            Assert.Equal(new Vector2(16f, 0f), cat[5].pivot);
            Assert.NotNull(OneShotAssets.Single("prop_ban_sign"));
            Assert.NotNull(OneShotAssets.Clip("Sfx/jump"));

            // Each material family has a mid, foreground and background copy, picked by depth.
            Material baked = OneShotAssets.BakedMaterial, lit = OneShotAssets.DepthLitMaterial;
            Assert.Equal(new[] { "OneShotSprite", "OneShotSpriteDepthLit" }, new[] { baked.name, lit.name });
            OneShotAssets.RuntimeSet set = OneShotAssets.SetFor(lit);
            Assert.Same(set.Foreground, OneShotAssets.ForDepth(lit, -2f));
            Assert.Same(set.Mid, OneShotAssets.ForDepth(lit, -1.1f));
            Assert.Same(set.Mid, OneShotAssets.ForDepth(lit, 3.3f));
            Assert.Same(set.Background, OneShotAssets.ForDepth(lit, 5f));
            Assert.Same(lit, OneShotAssets.BaseOf(set.Background));
            Assert.Same(set, OneShotAssets.SetFor(set.Foreground));
            Assert.Same(lit.shader, set.Background.shader);
            Assert.Same(OneShotAssets.SetFor(baked).Mid, OneShotAssets.Runtime(null));

            // In the scene, the director hands every family sprite its band's copy (others keep theirs);
            // hers keep the mid.
            var own = new Material(Shader.Find("Sprites/Default"));
            SpriteRenderer near = null, far = null, plain = null;
            Director(() =>
            {
                near = Drawn("Fence", new Vector3(5f, 0f, -2f), OneShotAssets.DepthLitMaterial);
                far = Drawn("Cloud", new Vector3(5f, 6f, 8f), OneShotAssets.BakedMaterial);
                plain = Drawn("Poster", new Vector3(5f, 1f, 8f), own);
            });
            Assert.Same(OneShotAssets.ForDepth(OneShotAssets.DepthLitMaterial, -2f), near.sharedMaterial);
            Assert.Same(OneShotAssets.ForDepth(OneShotAssets.BakedMaterial, 8f), far.sharedMaterial);
            Assert.Same(own, plain.sharedMaterial);
            Assert.Same(OneShotAssets.DepthLitSpriteMaterial, GameObject.Find("RabbitSprite").GetComponent<SpriteRenderer>().sharedMaterial);
        }

        // ---- rules and branches ----

        [Fact]
        public void Assets_MissingOnesWarnAndKeepWhatWorks()
        {
            // A missing sheet warns once and is empty; a missing clip warns each time; a missing single is null.
            Sprite[] none = null;
            Assert.Contains("[OneShot] missing sprite sheet rabbit_astronaut", Logged(() => none = OneShotAssets.Sheet("rabbit_astronaut")));
            Assert.Empty(none);
            Assert.Equal("", Logged(() => OneShotAssets.Sheet("rabbit_astronaut")));
            string twice = Logged(() => { OneShotAssets.Clip("Sfx/hum"); OneShotAssets.Clip("Sfx/hum"); });
            Assert.Equal(2, twice.Split("[OneShot] missing audio Sfx/hum").Length - 1);
            Assert.Null(OneShotAssets.Clip("Sfx/hum"));
            Assert.Null(OneShotAssets.Single("prop_astronaut"));

            // She keeps her outfit when the new one has no sheet.
            RabbitSprite rabbit = Director().Rabbit;
            rabbit.SetOutfit("astronaut");
            Assert.Equal("kinder", rabbit.Outfit);
        }

        [Fact]
        public void Layout_CutsFramesAndChecksSheets()
        {
            // A 40 px sheet takes the legacy 32x40 cell with its feet on the bottom edge; any other, the production one.
            RabbitSpriteLayout legacy = RabbitSpriteLayout.ForSheetHeight(40), production = RabbitSpriteLayout.ForSheetHeight(64);
            Assert.Equal(new Rect(96, 0, 32, 40), legacy.FrameRect(3));
            Assert.Equal(new Vector2(0.5f, 0f), legacy.Pivot);
            Assert.Equal(new Rect(192, 0, 64, 64), production.FrameRect(3));
            Assert.Equal(new Vector2(0.5f, 0.125f), production.Pivot);
            Assert.Same(production, RabbitSpriteLayout.ForSheetHeight(50));

            // A sheet must be whole frames, one row, all the core frames, and fit a texture unshrunk.
            Assert.Empty(production.ValidateSheet("rabbit_kinder", 2944, 64));
            Assert.Equal(3, production.ValidateSheet("rabbit_odd", 2900, 40).Count);
            Assert.Contains("larger than Unity's largest", production.ValidateSheet("rabbit_huge", 64 * 300, 64).Single());
            var drawn = ScriptableObject.CreateInstance<RabbitSpriteLayout>();
            drawn.pivotX = 0.51f;
            Assert.Contains("between pixels", drawn.Validate().Single());
        }

        /// <summary>The frames a fresh playback shows over the given frames at 60 per second.</summary>
        private static List<RabbitFrameResult> Playback(int sheet, string performance, float run, string pose = null, bool down = false, int frames = 40)
        {
            var playback = new RabbitPlayback();
            var input = new RabbitFrameInput
            {
                deltaTime = 1f / 60f, velocityX = run, grounded = true, down = down, forcedPose = pose,
                performance = performance, facing = 1f
            };
            return Enumerable.Range(0, frames).Select(_ => playback.Advance(in input, RabbitAnimationProfile.Default, sheet)).ToList();
        }

        private static int[] Shown(List<RabbitFrameResult> results) => results.Select(r => r.frame).Distinct().OrderBy(f => f).ToArray();

        [Fact]
        public void Playback_PicksFramesByPriorityAndSheet()
        {
            // Lying down wins over any pose; a pose holds over the run; lookback turns her round.
            Assert.Equal(new[] { 10 }, Shown(Playback(46, "Normal", 4f, "wave", down: true)));
            Assert.Equal(new[] { 44, 45 }, Shown(Playback(46, "Normal", 4f, "wave")));
            Assert.All(Playback(46, "Normal", 0f, "lookback"), r => Assert.Equal((39, true), (r.frame, r.flipX)));

            // A performance runs its own clip and step volume; an unknown one runs as Normal.
            List<RabbitFrameResult> timid = Playback(46, "Timid", 4f);
            Assert.Equal(new[] { 20, 21, 22, 23, 24, 25 }, Shown(timid));
            Assert.Equal(new[] { 21, 24 }, timid.Where(r => r.stepped).Select(r => r.frame).Distinct().OrderBy(f => f));
            Assert.All(timid.Where(r => r.stepped), r => Assert.Equal(0.14f, r.stepVolume));
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, Shown(Playback(46, "Cry", 4f)));

            // A sheet without the acting frames falls back to the base clips; "look" is forced on any sheet.
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, Shown(Playback(20, "Timid", 4f)));
            Assert.Equal(new[] { 0, 1 }, Shown(Playback(20, "Normal", 0f, "wave", frames: 60)));
            Assert.Equal(new[] { 11 }, Shown(Playback(20, "Normal", 0f, "look")));
        }
    }
}
