/*
 * Checks the one-shot scene's mood, lighting, pixel look and music by placing her at x positions,
 * letting time pass, and then reading the sun, fog, grading volume, audio sources, particle rates
 * and shader globals. Helper methods build the authored inputs: spatial mood tracks with markers
 * keyed by x, and music regions grouped under MusicRegion2D.RootName. The tests create these
 * inputs before calling a scene builder. Most facts follow one pattern: move her, wait a few
 * seconds so blends settle, then compare values within a 0.01 tolerance. Other facts query the
 * mood route directly through Evaluate without moving her.
 */
using System.Collections.Generic;
using System.Linq;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace GiftForPlayerOne.Tests
{
    /// <summary>O08-O11: mood, lights, pixel look and music, driven by where she stands.</summary>
    public class OneShotMoodTests : SceneTest
    {
        /// <summary>
        /// A directional light that Scene creates fresh for each test. O08 and O09 read its
        /// intensity as the mood's light level, and it stays unset in tests that call OneShotScene
        /// directly.
        /// </summary>
        private Light sun;

        // The example's scene with a sun; given tracks, the director gets them in its moodTracks.
        private OneShotDirector Scene(params SpatialMoodTrack[] tracks)
        {
            // The light is created before either scene builder runs, and the sun.intensity
            // assertions rely on the built scene driving this light.
            sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            // With no tracks, the standard one-shot scene is used, and its built-in route supplies
            // named moods such as "indoor play" and "outdoors". With tracks, only the core scene
            // is built and a director carrying the tracks is added by hand.
            if (tracks.Length == 0) return OneShotScene();
            Program.BuildCoreScene();
            new GameObject("OneShot").Add<OneShotDirector>("moodTracks", tracks);
            // Returned through the static Instance, which the tests then use as the director under
            // test.
            return OneShotDirector.Instance;
        }

        /// <summary>
        /// Passes when actual lies within expected ± tolerance. For example, expected 0.6 with the
        /// default tolerance accepts 0.59 to 0.61.
        /// </summary>
        private static void Near(float expected, float actual, float tolerance = 0.01f)
            => Assert.InRange(actual, expected - tolerance, expected + tolerance);

        private static void Near(Color expected, Color actual)
        {
            // Only red, green and blue are compared, channel by channel. Alpha is ignored, so fog
            // and tint colours match whatever alpha they carry.
            Near(expected.r, actual.r); Near(expected.g, actual.g); Near(expected.b, actual.b);
        }

        private static T Grade<T>(OneShotDirector d) where T : VolumeComponent
        {
            // Fails the test when the mood object's Volume profile lacks the requested override
            // type.
            Assert.True(d.Mood.GetComponent<Volume>().profile.TryGet(out T component));
            return component;
        }

        private static AudioSource Loop(OneShotDirector d, string key)
            => d.Mood.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == key + "_loop");

        private static float Rate(string weather)
            => GameObject.Find("Weather " + weather).GetComponent<ParticleSystem>().emission.rateOverTime.constant;

        private static SpatialMoodTrack Track(string name, BoxCollider2D area, params (float x, Mood mood)[] keys)
        {
            // The track root gets one child per key, in the order given. That order is kept, so an
            // out-of-order list can be built on purpose. The main tracks here pass a null area.
            var go = new GameObject(name);
            var markers = new List<SpatialMoodMarker>();
            foreach ((float x, Mood mood) in keys)
            {
                var m = new GameObject(mood.name);
                m.transform.SetParent(go.transform, false);
                // The position is set after parenting with worldPositionStays false. The root sits
                // at the origin, so the marker's world x equals the key x.
                m.transform.position = new Vector3(x, 0f, 0f);
                markers.Add(m.Add<SpatialMoodMarker>("mood", mood));
            }
            // The markers list is stored on the track in child order and later read back through
            // Markers.
            return go.Add<SpatialMoodTrack>("markers", markers, "area", area);
        }

        // Authored music regions under the group the director looks for.
        private static MusicRegion2D[] Regions(params (float x, string clip, float start, float volume, float fade)[] rows)
        {
            // The root carries MusicRegion2D.RootName so the music director can find the regions.
            // Each row becomes a child at its x, holding the clip, start time, volume and fade.
            var root = new GameObject(MusicRegion2D.RootName);
            // Select is lazy, so ToArray forces every region to exist now, before the scene is
            // built. The array keeps row order so tests can index regions by position.
            return rows.Select(r =>
            {
                var go = new GameObject("Region " + r.x);
                go.transform.SetParent(root.transform, false);
                go.transform.position = new Vector3(r.x, 0f, 0f);
                return go.Add<MusicRegion2D>("clip", r.clip, "startTime", r.start, "volume", r.volume, "fade", r.fade);
            }).ToArray();
        }

        // The music source playing the clip, or null.
        private static AudioSource On(MusicDirector music, string clip)
            => music.GetComponents<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip.name == clip);

        /// <summary>
        /// Only the name, light intensity and fog colour (parsed from hex) are set. Every other
        /// mood field keeps its default.
        /// </summary>
        private static Mood Lit(string name, float intensity, string fog) => new Mood { name = name, lightIntensity = intensity, fog = Mood.Hex(fog) };

        // A main track from dawn at x 0 to noon at x 20, and a tunnel track over its own area around x 10.
        private static (SpatialMoodTrack main, SpatialMoodTrack over) DawnToNoonWithATunnel()
        {
            // Dawn sits at x 0 with light 0.2 and black fog, and noon sits at x 20 with light 1.8
            // and white fog. Between them the values move linearly, so x 10 gives 1.0.
            SpatialMoodTrack main = Track("Main Mood", null, (0f, Lit("dawn", 0.2f, "#000000")), (20f, Lit("noon", 1.8f, "#FFFFFF")));
            // A trigger box at (10, 1) sized 4 by 4 serves as the area that limits the tunnel
            // track.
            BoxCollider2D tunnel = Box("Tunnel", new Vector2(10f, 1f), new Vector2(4f, 4f), true).GetComponent<BoxCollider2D>();
            return (main, Track("Tunnel Mood", tunnel, (10f, Lit("tunnel", 0.05f, "#102030"))));
        }

        [Fact]
        public void O08_Mood()
        {
            // Uses the built-in route; no authored tracks are given.
            OneShotDirector d = Scene();
            ColorAdjustments grading = Grade<ColorAdjustments>(d);

            // Indoors: the dim lilac grade, the room loop, motes.
            Put(30f);
            // Four seconds let the blend toward the new mood finish before exact values are
            // compared.
            Seconds(4f);
            Assert.Equal("indoor play", d.Mood.Current.name);
            Near(0.6f, sun.intensity);
            Assert.True(RenderSettings.fog);
            Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
            Color fog = Mood.Hex("#1C1F2E");
            Near(fog, RenderSettings.fogColor);
            Near(18f, RenderSettings.fogStartDistance);
            Near(-0.1f, grading.postExposure.value);
            // Expected values are written as products of two factors. The room loop is 0.5 * 0.5 =
            // 0.25, and the motes rate is 0.5 * 22 = 11.
            Near(0.5f * 0.5f, Loop(d, "room").volume);
            Near(0.5f * 22f, Rate("motes"));
            // Indoors, the camera rig's field-of-view offset sits 2 below
            // MoodDirector.BaseFieldOfViewOffset.
            Near(MoodDirector.BaseFieldOfViewOffset - 2f, Object.FindAnyObjectByType<PerspectiveCameraRig2D>().FieldOfViewOffset);
            // Band tints: mid is 40% of the sprite tint; the depth-lit foreground is 0.75 of mid,
            // the unlit background is pulled 12% toward the fog.
            Color mid = Color.Lerp(Color.white, Mood.Hex("#D8D0EC"), 0.4f);
            // Guards against the loop below passing vacuously when no runtime sets exist.
            Assert.NotEmpty(OneShotAssets.RuntimeSets);
            foreach (OneShotAssets.RuntimeSet set in OneShotAssets.RuntimeSets)
            {
                Near(mid, set.Mid.color);
                // Depth-lit sets are checked on the foreground band and all others on the
                // background band. Mid is white lerped 40% toward #D8D0EC. The foreground is mid *
                // 0.75 per channel. The background is mid lerped 12% toward the fog colour
                // #1C1F2E.
                if (set.Base == OneShotAssets.DepthLitMaterial) Near(mid * 0.75f, set.Foreground.color);
                else Near(Color.Lerp(mid, fog, 0.12f), set.Background.color);
            }

            // Out through the exit light: its flash lifts the exposure, then falls back to 0.
            Put(70f);
            // Read right after the move, with no time passed, so the exit flash still holds both
            // the override and the grade exposure above 1.
            Assert.True(d.Mood.ExposureOverride > 1f);
            Assert.True(grading.postExposure.value > 1f);
            Seconds(4f);
            // An exact 0, not an approximate one: after four seconds the flash override has fully
            // ended.
            Assert.Equal(0f, d.Mood.ExposureOverride);
            Assert.Equal("outdoors", d.Mood.Current.name);
            Near(1.35f, sun.intensity);
            Near(0.35f, grading.postExposure.value);
            Near(18f, grading.saturation.value);
            Near(1.3f, Grade<Bloom>(d).intensity.value);
            Near(0.18f, Grade<Vignette>(d).intensity.value);
            Near(0f, Loop(d, "room").volume);
            Near(0.55f, Loop(d, "playground").volume);
            Near(0.25f * 9f, Rate("leaves"));
            // The mood publishes a global shader vector. Its xyz hold the air colour and its w
            // holds a separate value, expected here to be 0.88.
            Vector4 air = Shader.GetGlobalVector("_OneShotAir");
            Near(Mood.Hex("#FFF1D0"), new Color(air.x, air.y, air.z));
            Near(0.88f, air.w);

            // Across the last high-school loops the route counts the days down in order.
            var names = new List<string>();
            // Samples the route every unit from x 600 to 699 at height 0.8. A name is recorded
            // only when it differs from the last one, so the list shows the order of moods, not
            // how long each lasts.
            for (float x = 600f; x < 700f; x += 1f)
            {
                string name = d.Mood.Evaluate(new Vector2(x, 0.8f)).name;
                if (names.Count == 0 || names[^1] != name) names.Add(name);
            }
            Assert.Equal(new[] { "39 days", "17 days", "7 days", "no more days", "rally" }, names);
        }

        [Fact]
        public void O08_MoodFromAuthoredTracks()
        {
            var (main, over) = DawnToNoonWithATunnel();
            // The override is listed first and main last. This order decides which track wins
            // inside the area and which one seeds the opening mood.
            OneShotDirector d = Scene(over, main);
            // The last track seeds the opening mood.
            Assert.Equal("dawn", d.Mood.Current.name);

            Put(5f);
            Seconds(4f);
            Assert.Equal("dawn", d.Mood.Current.name);
            // At x 5, a quarter of the way from dawn to noon, light is 0.2 + 0.25 * 1.6 = 0.6 and
            // fog is 0.25 grey. The mood's name still reads dawn.
            Near(0.6f, sun.intensity);
            Near(new Color(0.25f, 0.25f, 0.25f), RenderSettings.fogColor);
            // Inside the area the override track, listed first, wins.
            Put(10f);
            Seconds(4f);
            Assert.Equal("tunnel", d.Mood.Current.name);
            // Inside the area, the tunnel's single marker sets the light flat at 0.05.
            Near(0.05f, sun.intensity);
            // Past the last marker at x 20, the main track holds noon's values.
            Put(30f);
            Seconds(4f);
            Assert.Equal("noon", d.Mood.Current.name);
            Near(1.8f, sun.intensity);
        }

        [Fact]
        public void O09_Lights()
        {
            Scene();
            SceneLight2D Decal(SceneLight2D.Role role)
            {
                var go = new GameObject(role.ToString());
                go.AddComponent<SpriteRenderer>();
                // Every decal uses strength 0.8 and white, so each alpha below reads as 0.8 times
                // a factor that depends on the role.
                return go.Add<SceneLight2D>("role", role, "strength", 0.8f, "color", Color.white);
            }
            Light Lamp(MoodLight.Mode mode)
            {
                var go = new GameObject(mode + " Lamp");
                // All four lamps share intensity 2 and a rise range from 0 to 2. Only the mode
                // differs, and it decides how the mood scales each lamp.
                go.Add<MoodLight>("mode", mode, "intensity", 2f, "riseFrom", 0f, "riseTo", 2f);
                return go.GetComponent<Light>();
            }
            SceneLight2D patch = Decal(SceneLight2D.Role.SunPatch), pool = Decal(SceneLight2D.Role.LampPool), cast = Decal(SceneLight2D.Role.CastShadow);
            Light night = Lamp(MoodLight.Mode.Night), day = Lamp(MoodLight.Mode.Day), always = Lamp(MoodLight.Mode.Always), rise = Lamp(MoodLight.Mode.Rise);
            // Decals are only refreshed near her, so they go along.
            void At(float x)
            {
                Put(x);
                foreach (SceneLight2D l in new[] { patch, pool, cast }) l.transform.position = new Vector3(x, 0f, 0f);
                Seconds(4f);
            }
            // Looked up by name on each call because the object exists at some positions and not
            // at others; null means it is absent.
            GameObject HerLight() => GameObject.Find("Her Light (follows, real point light)");

            // Indoors the light is half sun, half dark.
            At(30f);
            Assert.InRange(SceneLight2D.SunStrength, 0.1f, 0.9f);
            Assert.InRange(SceneLight2D.Darkness, 0.1f, 0.9f);
            // The sun share left after darkness. For example, sun 0.5 and darkness 0.5 leave 0.25,
            // which gives a patch alpha of 0.2 and a day lamp of 0.5.
            float sunLeft = SceneLight2D.SunStrength * (1f - SceneLight2D.Darkness);
            Near(0.8f * sunLeft, patch.Alpha);
            Near(2f * sunLeft, day.intensity);

            At(70f);
            Near(0.8f, patch.Alpha);
            // Outdoors, the lamp pool keeps a floor of 0.2 of its strength. At night that floor
            // grows with darkness as 0.2 + 0.8 * darkness.
            Near(0.8f * 0.2f, pool.Alpha);
            Near(1.1f, cast.transform.localScale.y);
            GameObject shadow = GameObject.Find("Player Shadow (follows)");
            // The follow shadow tracks her x and sits at y 0.02.
            Near(70f, shadow.transform.position.x);
            Near(0.02f, shadow.transform.position.y);
            Near(0.5f, shadow.GetComponent<SceneLight2D>().Alpha);
            // Night lamps idle at 12% in daylight and rise with darkness as 2 * (0.12 + 0.88 *
            // darkness).
            Near(2f * 0.12f, night.intensity);
            Near(2f, day.intensity);
            Near(2f, always.intensity);
            // Mathf.SmoothStep(0, 1, 0.4) is 3 * 0.16 - 2 * 0.064 = 0.352, so the rise lamp is
            // expected at 0.704.
            Near(2f * Mathf.SmoothStep(0f, 1f, 0.4f), rise.intensity);
            Assert.Null(HerLight());

            // Past the trophy, in the black night.
            At(1300f);
            Assert.True(SceneLight2D.Darkness > 0.4f);
            Near(0f, patch.Alpha);
            Near(0.8f * (0.2f + 0.8f * SceneLight2D.Darkness), pool.Alpha);
            // At night the follow shadow drops to 0.6 of its daylight alpha of 0.5, which gives
            // 0.3.
            Near(0.5f * 0.6f, shadow.GetComponent<SceneLight2D>().Alpha);
            Near(2f * (0.12f + 0.88f * SceneLight2D.Darkness), night.intensity);
            Assert.False(day.enabled);
            Assert.True(always.enabled);
            Light her = HerLight().GetComponent<Light>();
            Assert.True(her.enabled);
            // Brighter in the dark; its flicker only dims, by up to 8%.
            float full = 2.4f * (0.35f + 0.65f * SceneLight2D.Darkness);
            // Full strength is 2.4 * (0.35 + 0.65 * darkness); darkness 0.6 gives 1.776. The lower
            // bound of 0.91 leaves a little slack below the 8% flicker dip.
            Assert.InRange(her.intensity, full * 0.91f, full + 0.01f);
            // Exact equality: the light sits at her position offset by (0, 1.6, -1.2), with no
            // lag.
            Assert.Equal(Her().transform.position + new Vector3(0f, 1.6f, -1.2f), her.transform.position);

            At(1620f);
            // At x 1620, past the cutoff that the shadow test places between 1605 and 1609, her
            // light is gone.
            Assert.Null(HerLight());
        }

        [Fact]
        public void O10_PixelLook()
        {
            var asset = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            // A fresh asset is made the default before the scene is built, so the pixel look works
            // on this instance and the test can read it back.
            GraphicsSettings.defaultRenderPipeline = asset;
            OneShotScene();
            // The pixel look uses a quarter render scale, one MSAA sample and point upscaling.
            // Post-processing stays on for the main camera.
            Assert.Equal(0.25f, asset.renderScale);
            Assert.Equal(1, asset.msaaSampleCount);
            Assert.Equal(UpscalingFilterSelection.Point, asset.upscalingFilter);
            Assert.True(Camera.main.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);

            Press(Key.P);
            Release(Key.P);
            Assert.Equal(1f, asset.renderScale);
            Assert.Equal(4, asset.msaaSampleCount);
            Assert.Equal(UpscalingFilterSelection.Auto, asset.upscalingFilter);
            // A Press alone flips the look back, which shows the toggle acts on press rather than
            // release.
            Press(Key.P);
            Assert.Equal(0.25f, asset.renderScale);
        }

        [Fact]
        public void O11_Music()
        {
            OneShotDirector d = OneShotScene();
            // No region root was created, so the director does not use scene lines.
            Assert.False(d.Music.UsesSceneLines);
            // The nap room is silent; the door opens onto the childhood theme.
            Seconds(1f);
            Assert.Equal("(silence)", d.Music.Playing);
            Put(60f);
            Seconds(3f);
            Assert.Equal("music_childhood", d.Music.Playing);
            // The childhood theme plays at 0.75 of the director's Level.
            Near(0.75f * d.Music.Level, On(d.Music, "music_childhood").volume);
            // Middle school: the school theme crossfades in over 3 s.
            Put(300.5f);
            Seconds(1f);
            Assert.Equal("music_school", d.Music.Playing);
            // One second into the 3 s crossfade, both themes are above 0.1. Three seconds later
            // the old source is no longer playing.
            Assert.True(On(d.Music, "music_childhood").volume > 0.1f && On(d.Music, "music_school").volume > 0.1f);
            Seconds(3f);
            Assert.Null(On(d.Music, "music_childhood"));
            // The exam hall is silent; the gate run picks the school theme up at 150 s.
            Put(760f);
            Seconds(2f);
            Assert.Equal("(silence)", d.Music.Playing);
            Put(770f);
            // Checked without waiting: at x 770 the school theme is already playing, seeked to 150
            // s.
            Assert.Equal("music_school", d.Music.Playing);
            Near(150f, On(d.Music, "music_school").time, 0.1f);
        }

        [Fact]
        public void O11_MusicRegions()
        {
            // Each row holds x, clip, start, volume and fade. The third region has an empty clip
            // and volume 0, and it plays as silence.
            MusicRegion2D[] regions = Regions((-10f, "music_childhood", 0f, 0.6f, 1f), (20f, "music_create", 5f, 0.8f, 2f), (40f, "", 0f, 0f, 0.5f));
            OneShotDirector d = OneShotScene();
            MusicDirector music = d.Music;

            Seconds(2f);
            // Regions existing before the build switch the director to scene lines.
            Assert.True(music.UsesSceneLines);
            Assert.Equal(regions[0], music.CurrentSource);
            Assert.Equal("music_childhood", music.Playing);
            // The region's volume times the mood's music level, times the mute.
            Near(0.6f * d.Mood.Current.musicLevel, On(music, "music_childhood").volume);
            music.Mute = 0.5f;
            Seconds(2f);
            Near(0.6f * d.Mood.Current.musicLevel * 0.5f, On(music, "music_childhood").volume);
            // Mute returns to 1 so the later volume checks use the plain product.
            music.Mute = 1f;

            // Forward into the next region: its piece starts at its start time while the first fades.
            Put(25f);
            Assert.Equal(regions[1], music.CurrentSource);
            Assert.Equal("music_create", music.Playing);
            // Read at once after the move: the new piece starts at its 5 s start time while the
            // childhood source is still fading out.
            Near(5f, On(music, "music_create").time, 0.05f);
            Assert.NotNull(On(music, "music_childhood"));
            Seconds(3f);
            Assert.Null(On(music, "music_childhood"));
            Near(0.8f * d.Mood.Current.musicLevel, On(music, "music_create").volume);
            // Into silence and back: the piece resumes where it was left.
            float left = On(music, "music_create").time;
            Put(45f);
            Seconds(1f);
            Assert.Equal("(silence)", music.Playing);
            Put(25f);
            Assert.Equal("music_create", music.Playing);
            Assert.True(On(music, "music_create").time > left);

            music.CutAll();
            // CutAll leaves none of the director's audio sources playing.
            Assert.All(music.GetComponents<AudioSource>(), s => Assert.False(s.isPlaying));
        }

        [Fact]
        public void MoodRoute_BlendsBetweenKeys_AndGoesByAltitudeInTheFall()
        {
            // The fall zone is built before the scene so the route can pick it up. The test treats
            // it as spanning y 0 down to -100, so y -45 is 45% of the way down.
            Box("ZONE_Falling", new Vector2(1190f, -50f), new Vector2(20f, 100f), true);
            // A door cue moved left re-times its keys ahead of ones added before them.
            new GameObject("CUE_Door").transform.position = new Vector3(40f, 0f, 0f);
            OneShotDirector d = Scene();
            Assert.Equal("outdoors", d.Mood.Evaluate(new Vector2(25f, 0f)).name);
            // With the door cue at 40, x 53.5 is halfway between the indoor and outdoor keys.
            // Light is (0.6 + 1.35) / 2 = 0.975, and at exactly halfway the name already reads
            // outdoors.
            Mood half = d.Mood.Evaluate(new Vector2(53.5f, 0.8f));
            Near((0.6f + 1.35f) / 2f, half.lightIntensity);
            Assert.Equal("outdoors", half.name);
            // Far before the first key and far past the last, the route clamps to its end moods.
            Assert.Equal("nap room", d.Mood.Evaluate(new Vector2(-500f, 0f)).name);
            Assert.Equal("credits", d.Mood.Evaluate(new Vector2(1e6f, 0f)).name);
            // In the fall the mood goes by height: 45% of the way down is the memories mood.
            Mood memories = d.Mood.Evaluate(new Vector2(1190f, -45f));
            Assert.Equal("falling (memories)", memories.name);
            // Halfway down, at y -22.5, exposure is the average of 0.8 and -0.05, which is 0.375.
            Near((0.8f - 0.05f) / 2f, d.Mood.Evaluate(new Vector2(1190f, -22.5f)).exposure);
            // Near the bottom, at y -99.9, light is 0.35.
            Near(0.35f, d.Mood.Evaluate(new Vector2(1190f, -99.9f)).lightIntensity);
            // Above the zone the route holds.
            Assert.Equal("falling (dark)", d.Mood.Evaluate(new Vector2(1195f, 10f)).name);
        }

        [Fact]
        public void AuthoredTracks_SkipDisabledInvalidAndHidden_ElseHoldTheMood()
        {
            var (main, over) = DawnToNoonWithATunnel();
            // Markers out of order along x: logged, and never claims a point.
            SpatialMoodTrack bad = Track("Bad Mood", null, (0f, Lit("a", 0f, "#000000")), (10f, Lit("b", 0f, "#000000")), (5f, Lit("c", 0f, "#000000")));
            // The bad track comes first, ahead of the valid ones, so it must be skipped rather
            // than simply losing to them.
            OneShotDirector d = Scene(bad, over, main);
            Assert.NotNull(bad.ValidationError());
            // The point (9, 4) is not claimed by the tunnel, so main answers. At x 9, 45% of the
            // way to noon, the blend still carries dawn's name.
            Assert.Equal("dawn", d.Mood.Evaluate(new Vector2(9f, 4f)).name);
            over.enabled = false;
            // With the override disabled, x 10 is main's midpoint: light is 0.2 + 0.5 * 1.6 = 1.0,
            // and the name turns to noon at exactly halfway.
            Mood blend = d.Mood.Evaluate(new Vector2(10f, 1f));
            Assert.Equal("noon", blend.name);
            Near(1f, blend.lightIntensity);
            // A hidden marker drops out of the blend.
            main.Markers[1].gameObject.SetActive(false);
            // With the noon marker inactive only dawn remains, so x 30 gives dawn rather than
            // noon.
            Assert.Equal("dawn", d.Mood.Evaluate(new Vector2(30f, 0f)).name);
            main.enabled = false;
            // Once no track is enabled, Evaluate returns the very same Current instance.
            Assert.Same(d.Mood.Current, d.Mood.Evaluate(new Vector2(30f, 0f)));
        }

        [Fact]
        public void FollowShadow_FadesWithHeight_HidesOverNothing_HerLightNearReality()
        {
            Scene();
            Put(70f);
            Seconds(2f);
            SceneLight2D shadow = GameObject.Find("Player Shadow (follows)").GetComponent<SceneLight2D>();
            // The baseline alpha on the floor at x 70, taken after two seconds of settling.
            float onGround = shadow.Alpha;
            // 3.5 above the floor: half as strong, three quarters the size.
            Put(70f, 4.4f);
            Near(onGround * 0.5f, shadow.Alpha, 0.02f);
            Near(0.75f, shadow.transform.localScale.x, 0.02f);
            // At x 2070 there is nothing beneath her, and the shadow alpha is exactly 0.
            Put(2070f);
            Assert.Equal(0f, shadow.Alpha);
            // Just past the reality line her light stays on only while she is low.
            GameObject HerLight() => GameObject.Find("Her Light (follows, real point light)");
            Put(1605f);
            Assert.NotNull(HerLight());
            Put(1609f);
            Assert.Null(HerLight());
            // At the same x 1609 but at y -2, she is low enough that her light comes back.
            Put(1609f, -2f);
            Assert.NotNull(HerLight());
        }

        [Fact]
        public void PixelLook_KeepsALongerShadowRange_Reapplies_RestoresOnDisable()
        {
            var asset = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            // A non-default shadow distance and MSAA count make restored values distinguishable
            // from defaults.
            asset.shadowDistance = 120f;
            asset.msaaSampleCount = 2;
            GraphicsSettings.defaultRenderPipeline = asset;
            OneShotDirector d = OneShotScene();
            // Applying the pixel look leaves the longer 120 shadow range untouched.
            Assert.Equal(120f, asset.shadowDistance);
            // Another script sets the scale back; the pixel look wins within a second.
            asset.renderScale = 1f;
            // Sixty frames after the scale was reset from outside, the pixel look has put 0.25
            // back.
            Engine.Frames(60);
            Assert.Equal(0.25f, asset.renderScale);
            // Disabling the component restores scale 1, the two MSAA samples set above, Auto
            // upscaling and the 120 shadow distance.
            d.GetComponent<PixelLook>().enabled = false;
            Assert.Equal(1f, asset.renderScale);
            Assert.Equal(2, asset.msaaSampleCount);
            Assert.Equal(UpscalingFilterSelection.Auto, asset.upscalingFilter);
            Assert.Equal(120f, asset.shadowDistance);
        }

        [Fact]
        public void MusicRegions_WaitOnAShortWalkBack_KeepTheBedOnAMissingClip()
        {
            // The third region names a clip that does not exist.
            Regions((-10f, "music_childhood", 0f, 0.8f, 2.5f), (20f, "music_create", 0f, 0.8f, 2.5f), (40f, "music_nope", 0f, 0.8f, 2.5f));
            MusicDirector music = OneShotScene().Music;
            Put(25f);
            Seconds(0.5f);
            // Region is the index in authored order, so 1 means the region at x 20.
            Assert.Equal(1, music.Region);
            // One unit back over the line: the piece holds for the dwell, then changes.
            Put(19f);
            // At x 19, one unit back, twelve frames fall within the dwell, so region 1 holds.
            // After 0.3 s more it switches to region 0.
            Engine.Frames(12);
            Assert.Equal(1, music.Region);
            Seconds(0.3f);
            Assert.Equal(0, music.Region);
            Assert.Equal("music_childhood", music.Playing);
            // Well past the line it changes at once.
            Put(25f);
            // At x 25, five units past the line, the switch is immediate.
            Assert.Equal(1, music.Region);
            Put(45f);
            Seconds(3f);
            // The region index moves to 2, but the missing clip leaves music_create playing as the
            // bed.
            Assert.Equal(2, music.Region);
            Assert.Equal("music_create", music.Playing);
        }
    }
}
