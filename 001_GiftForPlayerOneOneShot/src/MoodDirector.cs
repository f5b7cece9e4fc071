/*
 * Turns the player's world position into a Mood and pushes it, frame by frame, into the sun light,
 * fog, ambient light, a runtime post-processing volume, global shader vectors, sprite material
 * colours, the 2D scene lights, the camera, a particle rig and eleven looping ambient sounds.
 * Build must run first: it finds the sun, creates the volume, the particle rig and the audio
 * sources, and then either keeps authored spatial tracks or reads the two altitude zones and
 * builds an x-sorted keyframe route. Evaluate picks the target mood for a position: tracks first,
 * otherwise the fall zone, then the ascent zone, then the route. LateUpdate eases Current toward
 * that target and Apply writes it everywhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>Post-processing grade + ambient sound + particle weather + FOV, all driven off the player's position.</summary>
    public sealed class MoodDirector : MonoBehaviour
    {
        /// <summary>
        /// Global shader property IDs are resolved once per type and reused by every
        /// SetGlobalVector call in Apply, which avoids a string lookup each frame.
        /// </summary>
        private static readonly int AmbientId = Shader.PropertyToID("_OneShotAmbient");
        private static readonly int GainsId = Shader.PropertyToID("_OneShotLightGains");
        private static readonly int AirId = Shader.PropertyToID("_OneShotAir");
        private static readonly int AirRangeId = Shader.PropertyToID("_OneShotAirRange");

        /// <summary>
        /// Added to every mood's fov before it reaches the camera rig, so a mood fov of -4 gives a
        /// rig offset of -16 and a mood fov of 0 still gives -12.
        /// </summary>
        public const float BaseFieldOfViewOffset = -12f;

        /// <summary>
        /// When this holds at least one entry, Evaluate consults only these tracks and the zone and
        /// route fields stay unused.
        /// </summary>
        private SpatialMoodTrack[] authoredTracks;

        /// <summary>
        /// Null until Build runs; LateUpdate does nothing while it is null, so Apply never runs
        /// against the volume components before BuildVolume has created them.
        /// </summary>
        private Transform player;
        /// <summary>
        /// May stay null if the scene has no active directional light; Apply then skips every
        /// sun-specific write.
        /// </summary>
        private Light sun;
        private PerspectiveCameraRig2D rig;
        private Volume volume;
        private Bloom bloom;
        private ColorAdjustments grading;
        private Vignette vignette;
        private FilmGrain grain;
        private ChromaticAberration aberration;
        private ParticleRig particles;
        private Camera view;

        /// <summary>
        /// The smoothed mood that is actually displayed. It is seeded by Build and then blended
        /// toward Evaluate's result every LateUpdate, so it usually sits between route keys rather
        /// than equalling one.
        /// </summary>
        public Mood Current { get; private set; }

        /// <summary>Exposure adjustment from the settings brightness slider.</summary>
        public float ExposureOverride { get; set; }

        /// <summary>
        /// Null falls back to BandTint.LegacyUnlit in Apply; LitBands likewise falls back to
        /// BandTint.DepthLitDefault.
        /// </summary>
        public OneShotAssets.BandTint UnlitBands { get; set; }
        public OneShotAssets.BandTint LitBands { get; set; }

        /// <summary>Applies authored spatial tracks when present; otherwise falls back to the legacy route.</summary>
        public void Build(Transform playerTransform, PerspectiveCameraRig2D cameraRig,
                          Func<string, float, float> anchorX, SpatialMoodTrack[] tracks = null)
        {
            // Only references are stored here; Apply reads rig and player every frame, and a null
            // rig just skips the field-of-view and height writes.
            player = playerTransform;
            rig = cameraRig;
            sun = FindSun();
            if (sun != null)
            {
                // The scene's own sun settings become the base that every mood scales, so a mood
                // lightIntensity of 1.35 on a sun authored at 2 gives 2.7. The 0.1 floor keeps a
                // sun authored at zero intensity from staying dark whatever the mood asks for.
                sunBaseIntensity = Mathf.Max(0.1f, sun.intensity);
                sunBaseColor = sun.color;
                if (sun.shadows == LightShadows.None) sun.shadows = LightShadows.Soft;
            }
            // Creates the volume overrides that Apply writes; this has to happen before the first
            // LateUpdate with a player set.
            BuildVolume();
            // The weather rig lives on its own child object, and Apply hands it each mood through
            // SetWeights.
            particles = new GameObject("OneShot Weather").AddComponent<ParticleRig>();
            particles.transform.SetParent(transform, false);
            // Each key gets its own looping AudioSource on this GameObject, loaded from
            // "Sfx/<key>_loop". Sources start at volume 0 and are already playing, so Apply only
            // has to fade volume. A key whose clip is missing is still stored in loops; its source
            // never plays, and SetLoop changes its volume silently.
            foreach (string key in new[] { "room", "playground", "wind", "rain", "night", "crowd", "applause", "breath", "tick", "writing", "heart" })
            {
                AudioSource src = gameObject.AddComponent<AudioSource>();
                src.clip = OneShotAssets.Clip("Sfx/" + key + "_loop");
                src.loop = true;
                src.volume = 0f;
                src.playOnAwake = false;
                if (src.clip != null) src.Play();
                loops[key] = src;
            }
            // Linear fog is required for the fogStart and fogEnd distances written in Apply to
            // take effect, and flat ambient mode makes RenderSettings.ambientLight the value that
            // is used.
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.ambientMode = AmbientMode.Flat;

            authoredTracks = tracks;
            // The authored path: tracks are kept even when validation fails. Each bad entry is
            // only logged, Evaluate skips null entries and still asks invalid ones.
            if (authoredTracks is { Length: > 0 })
            {
                foreach (SpatialMoodTrack track in authoredTracks)
                {
                    if (track == null || track.ValidationError() != null)
                    {
                        Debug.LogError($"[OneShot Mood] Invalid authored track: {(track != null ? $"{track.name}: {track.ValidationError()}" : "missing track")}", this);
                    }
                }

                // The starting mood comes from the last track's first mood, stored as a Copy under
                // the same name. A null last entry, or one without a first mood, falls back to a
                // default Mood.
                SpatialMoodTrack initialTrack = authoredTracks[^1];
                Mood initialMood = initialTrack != null ? initialTrack.FirstMood() : null;
                Current = initialMood != null ? initialMood.Copy(initialMood.name) : new Mood();
                // Returning here means ReadZones and BuildRoute never run on the authored path, so
                // route stays empty and the zone flags stay false.
                return;
            }

            // Legacy path: zones are read before the route is built, because Evaluate checks both
            // zones ahead of the route.
            ReadZones();
            BuildRoute(anchorX);
        }

        private static Light FindSun()
        {
            // Takes the first directional light the search yields among active objects and ignores
            // any other directional lights.
            foreach (Light l in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsInactive.Exclude))
                if (l.type == LightType.Directional) return l;
            return null;
        }

        private void BuildVolume()
        {
            // A global volume with priority 50 and a profile created at runtime. With overrides
            // set to true when each component is added, the values written later in Apply win over
            // lower-priority global volumes.
            volume = gameObject.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = 50;
            VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.name = "OneShot Mood";
            volume.profile = profile;
            Tonemapping tonemap = profile.Add<Tonemapping>(true);
            // Tonemapping, bloom threshold and scatter, vignette smoothness and grain type are set
            // once here; bloom, vignette, grain, colour adjustments and aberration intensity are
            // rewritten from the mood every frame.
            tonemap.mode.Override(TonemappingMode.Neutral);
            bloom = profile.Add<Bloom>(true);
            bloom.threshold.Override(0.85f);
            bloom.scatter.Override(0.72f);
            grading = profile.Add<ColorAdjustments>(true);
            vignette = profile.Add<Vignette>(true);
            vignette.smoothness.Override(0.45f);
            grain = profile.Add<FilmGrain>(true);
            grain.type.Override(FilmGrainLookup.Thin1);
            aberration = profile.Add<ChromaticAberration>(true);
        }

        /// <summary>
        /// World-space rectangles of the two altitude zones, valid only when the matching flag is
        /// true.
        /// </summary>
        private Rect fallZone, ascentZone;
        private bool hasFall, hasAscent;

        /// <summary>
        /// Reads the two vertical zones whose moods follow altitude: the fall (white to dark) and the ascent (night to dawn).
        /// </summary>
        private void ReadZones()
        {
            // A missing zone object, or one without a BoxCollider2D, leaves its flag false, and
            // Evaluate then skips that zone entirely.
            hasFall = TryZone("ZONE_Falling", out fallZone);
            hasAscent = TryZone("ZONE_AscendingWrap", out ascentZone);
        }

        private static bool TryZone(string name, out Rect rect)
        {
            rect = default;
            // GameObject.Find matches active objects by name only, so the first match wins if
            // names repeat.
            GameObject go = GameObject.Find(name);
            if (go == null || !go.TryGetComponent(out BoxCollider2D box)) return false;
            // The rectangle is centred on the transform position plus the collider offset and uses
            // box.size as it stands, with no transform scale or rotation applied.
            Vector2 c = (Vector2)go.transform.position + box.offset;
            rect = new Rect(c - box.size / 2f, box.size);
            return true;
        }

        /// <summary>
        /// Keyframes of (world x, mood), sorted ascending by x at the end of BuildRoute; Evaluate
        /// walks them to blend between neighbours.
        /// </summary>
        private readonly List<(float x, Mood mood)> route = new();
        /// <summary>
        /// The defaults matter only when no sun is found, because Build overwrites both fields when
        /// it finds one.
        /// </summary>
        private float sunBaseIntensity = 1f;
        private Color sunBaseColor = Color.white;
        /// <summary>
        /// These six moods are held in fields rather than the route because Evaluate blends them by
        /// height inside the fall and ascent zones.
        /// </summary>
        private Mood fallTop, fallMid, fallBottom, ascentBottom, ascentMid, ascentTop;

        /// <summary>
        /// Build the route from anchors so reordering levels re-times everything.
        /// </summary>
        private void BuildRoute(Func<string, float, float> anchorX)
        {
            // -- Childhood --
            Mood napRoom = new()
            {
                name = "nap room",
                light = Hex("#8C90C8"), lightIntensity = 0.35f,
                ambient = Hex("#2E3150"),
                fog = Hex("#1C1F2E"), fogStart = 18f, fogEnd = 55f,
                exposure = -0.35f, saturation = -15f, contrast = 8f, filter = Hex("#C8CCFF"),
                bloom = 0.5f, vignette = 0.5f, grain = 0.25f,
                spriteTint = Hex("#A8A8CC"), fov = -4f,
                motes = 0.8f, room = 0.9f, musicLevel = 0.6f
            };
            // Derived moods are built with Copy, a new name and a lambda that sets only the fields
            // that differ from the base. Fields that a new Mood initializer leaves unset keep
            // Mood's own defaults.
            Mood indoor = napRoom.Copy("indoor play", m =>
            {
                m.light = Hex("#C8B8E8"); m.lightIntensity = 0.6f;
                m.ambient = Hex("#4A4668");
                m.exposure = -0.1f; m.saturation = 0f;
                m.vignette = 0.38f;
                m.spriteTint = Hex("#D8D0EC"); m.fov = -2f;
                m.motes = 0.5f; m.room = 0.5f; m.playground = 0.15f;
            });
            var outdoors = new Mood
            {
                name = "outdoors",
                light = Hex("#FFF1C8"), lightIntensity = 1.35f, ambient = Hex("#F2DDB0"),
                fog = Hex("#FFF1D0"), fogStart = 30f, fogEnd = 95f,
                exposure = 0.35f, saturation = 18f, contrast = 8f, filter = Hex("#FFF6E8"),
                bloom = 1.3f, vignette = 0.18f, spriteTint = Color.white,
                motes = 0.35f, leaves = 0.25f, playground = 1f, wind = 0.1f
            };
            Mood dusk = outdoors.Copy("playground dusk", m =>
            {
                m.light = Hex("#FFC890"); m.lightIntensity = 1.05f;
                m.ambient = Hex("#E8C09A"); m.fog = Hex("#F2D9A0");
                m.exposure = 0.1f; m.vignette = 0.32f; m.spriteTint = Hex("#FFE4C8");
                m.playground = 0.35f; m.musicLevel = 0.45f;
            });
            Mood doorwayPause = dusk.Copy("the door", m => { m.playground = 0.12f; m.musicLevel = 0.25f; m.vignette = 0.45f; m.exposure = 0f; });
            // Exposure -6 drives the scene near black: in Apply the haze and camera background are
            // scaled by 2^-6 = 1/64 of the fog colour, and Darkness gains 3.6, which clamps it to
            // 1.
            Mood blackout = doorwayPause.Copy("blackout", m => { m.exposure = -6f; m.playground = 0f; m.musicLevel = 0.2f; m.motes = 0f; m.leaves = 0f; });

            // -- Primary school --
            var primaryDay = new Mood
            {
                name = "primary afternoon",
                light = Hex("#FFF4E0"), lightIntensity = 1.2f, ambient = Hex("#E2DED0"),
                fog = Hex("#E8F0F6"), fogStart = 32f, fogEnd = 100f,
                exposure = 0.02f, saturation = 16f, contrast = 14f, filter = Hex("#FFFDF6"),
                bloom = 1f, vignette = 0.15f, leaves = 0.45f, motes = 0.2f, wind = 0.12f
            };
            Mood primaryDusk = primaryDay.Copy("primary evening", m =>
            {
                m.light = Hex("#FFB070"); m.lightIntensity = 1.15f;
                m.ambient = Hex("#E8B48A"); m.fog = Hex("#F7B87A");
                m.exposure = 0.02f; m.saturation = 15f; m.contrast = 14f;
                m.filter = Hex("#FFE2C4"); m.spriteTint = Hex("#FFE6D0");
                m.bloom = 1.25f; m.leaves = 0.3f; m.paper = 0.25f;
            });

            // -- Middle school --
            var middleDay = new Mood
            {
                name = "middle school",
                light = Hex("#F4F2EC"), lightIntensity = 1f, ambient = Hex("#CFD2CC"),
                fog = Hex("#D8DDE0"), fogStart = 28f, fogEnd = 85f,
                exposure = 0.05f, saturation = -6f, contrast = 14f, filter = Hex("#F6F6F2"),
                bloom = 0.7f, vignette = 0.22f, paper = 0.2f, crowd = 0.25f
            };
            Mood awards = middleDay.Copy("possibility", m =>
            {
                m.light = Hex("#FFF0D8"); m.lightIntensity = 1.25f;
                m.saturation = 28f; m.contrast = 6f; m.bloom = 1.5f;
                m.filter = Hex("#FFF4EA"); m.paper = 0.7f; m.motes = 0.6f; m.confetti = 0.25f;
                m.fov = 3f; m.crowd = 0.1f;
            });
            Mood beingWatched = middleDay.Copy("being watched", m =>
            {
                m.light = Hex("#9AA0B0"); m.lightIntensity = 0.7f; m.ambient = Hex("#5A5E6B"); m.fog = Hex("#5A5E68");
                m.exposure = -0.3f; m.saturation = -40f; m.contrast = 22f; m.vignette = 0.55f;
                m.spriteTint = Hex("#B8BCC8"); m.crowd = 0.6f; m.paper = 0.1f; m.aberration = 0.15f;
                m.musicLevel = 0.8f;
            });
            Mood companion = middleDay.Copy("sunset companion", m =>
            {
                m.light = Hex("#FFA868"); m.lightIntensity = 1.15f;
                m.ambient = Hex("#E0A888"); m.fog = Hex("#F2A070");
                m.filter = Hex("#FFD4B0"); m.saturation = 6f; m.vignette = 0.3f;
                m.spriteTint = Hex("#FFDCC4"); m.bloom = 1.3f;
                m.crowd = 0f; m.paper = 0.05f;
            });
            Mood examStorm = companion.Copy("exam paper storm", m =>
            {
                m.light = Hex("#C89A80"); m.lightIntensity = 0.8f;
                m.exposure = -0.15f; m.vignette = 0.55f;
                m.paper = 2.2f; m.wind = 0.5f;
            });

            // -- High school --
            var highDay = new Mood
            {
                name = "high school: 100 days",
                light = Hex("#E8ECEF"), lightIntensity = 1f, ambient = Hex("#C8CCD0"),
                fog = Hex("#D6DAE0"), fogStart = 26f, fogEnd = 80f,
                exposure = 0.05f, saturation = -18f, contrast = 16f, filter = Hex("#F0F4F8"),
                bloom = 0.6f, vignette = 0.28f, spriteTint = Hex("#EEF0F2"),
                crowd = 0.35f, paper = 0.15f
            };
            // Dusk toward the end — orange light over the grey.
            Mood higherDusk = highDay.Copy("73 days", m => { m.light = Hex("#E0A070"); m.ambient = Hex("#B8987C"); m.fog = Hex("#D8A27A"); m.filter = Hex("#FFE0C8"); m.spriteTint = Hex("#F0D8C8"); });
            Mood higherNight = highDay.Copy("39 days", m =>
            {
                m.light = Hex("#6070A8"); m.lightIntensity = 0.45f; m.ambient = Hex("#1E2640"); m.fog = Hex("#1F2A44");
                m.exposure = -0.25f; m.saturation = -10f; m.filter = Hex("#B8C4FF"); m.bloom = 1.3f;
                m.vignette = 0.45f; m.spriteTint = Hex("#8C98C0"); m.crowd = 0.1f; m.stars = 0.3f;
            });
            Mood lightLate = higherNight.Copy("17 days", m => { m.lightIntensity = 0.3f; m.exposure = -0.4f; m.vignette = 0.55f; m.fov = -2f; m.musicLevel = 0.75f; });
            Mood lightMorning = highDay.Copy("7 days", m => { m.light = Hex("#F2F4F6"); m.exposure = 0.3f; m.saturation = -28f; m.bloom = 0.9f; m.crowd = 0.2f; });
            Mood exam100 = highDay.Copy("rally", m => { m.light = Hex("#FFF0E0"); m.lightIntensity = 1.3f; m.saturation = 10f; m.contrast = 10f; m.bloom = 1.1f; m.filter = Hex("#FFF0E8"); m.crowd = 1f; m.confetti = 0.8f; });
            Mood exam = highDay.Copy("exam hall", m => { m.saturation = -45f; m.crowd = 0f; m.vignette = 0.5f; m.exposure = -0.05f; m.musicLevel = 0.35f; m.paper = 0f; m.confetti = 0f; });
            Mood examChase = highDay.Copy("the gate run", m =>
            {
                m.light = Hex("#FFB070"); m.lightIntensity = 1.4f;
                m.ambient = Hex("#F0B890"); m.fog = Hex("#E8A06A");
                m.exposure = 0.3f; m.saturation = 20f; m.filter = Hex("#FFD8B0");
                m.bloom = 1.8f; m.vignette = 0.3f; m.spriteTint = Hex("#FFE0C8");
                m.paper = 1f; m.crowd = 1f; m.wind = 0.4f; m.fov = 4f;
                m.musicLevel = 1.1f;
            });

            // -- College --
            Mood collegeDay = new()
            {
                name = "college: and then?",
                light = Hex("#E6EDF2"), lightIntensity = 0.95f, ambient = Hex("#D2DAE2"),
                fog = Hex("#DDE6EE"), fogStart = 20f, fogEnd = 70f,
                exposure = 0.12f, saturation = -32f, contrast = -4f, filter = Hex("#F4F8FA"),
                bloom = 0.55f, vignette = 0.12f, spriteTint = Hex("#E4E8EC"),
                fov = 5f, height = 0.6f, leaves = 0.12f, wind = 0.85f, musicLevel = 0f
            };
            Mood trees = collegeDay.Copy("woods thicken", m => { m.light = Hex("#B8C7B5"); m.ambient = Hex("#8FA886"); m.fog = Hex("#8FA886"); m.saturation = -5f; m.wind = 1f; m.leaves = 0.8f; m.fov = 5f; m.musicLevel = 1f; });
            Mood collegeRain = trees.Copy("rain", m => { m.light = Hex("#8C969E"); m.lightIntensity = 0.6f; m.ambient = Hex("#6F7A80"); m.fog = Hex("#7F8A92"); m.exposure = -0.2f; m.rain = 1.6f; m.rainLoop = 1f; m.vignette = 0.4f; m.spriteTint = Hex("#B8C0C8"); m.fov = 6f; m.leaves = 0.5f; });
            Mood collegeHot = trees.Copy("blazing sun", m => { m.light = Hex("#FFF0B0"); m.lightIntensity = 1.8f; m.ambient = Hex("#F0E0A0"); m.fog = Hex("#FFE9A8"); m.exposure = 0.6f; m.saturation = 10f; m.bloom = 2.2f; m.rain = 0f; m.rainLoop = 0f; m.fov = 7f; m.aberration = 0.2f; m.wind = 0.7f; });
            Mood collegeMore = collegeRain.Copy("rain again", m => { m.fov = 7f; m.aberration = 0.25f; });
            Mood collegeLost = collegeHot.Copy("white", m => { m.light = Color.white; m.ambient = Hex("#F4F6F4"); m.fog = Color.white; m.fogStart = 12f; m.fogEnd = 50f; m.exposure = 0.9f; m.saturation = -50f; m.bloom = 2.6f; m.spriteTint = Color.white; m.fov = 8f; m.aberration = 0.35f; m.wind = 1f; m.leaves = 0.2f; });
            Mood lostDeep = collegeLost.Copy("breaking ground", m => { m.exposure = 1f; m.fogStart = 6f; m.fogEnd = 34f; m.aberration = 0.45f; m.grain = 0.3f; });
            // The drop itself: white, then memories, then dark.
            fallTop = lostDeep.Copy("falling (white)", m => { m.exposure = 0.8f; m.fov = 9f; m.musicLevel = 0f; m.breath = 0.4f; m.wind = 0.9f; m.sparks = 0.2f; m.leaves = 0f; });
            fallMid = new()
            {
                name = "falling (memories)",
                light = Hex("#9AA4C0"), lightIntensity = 0.6f, ambient = Hex("#6A7288"), fog = Hex("#8C94A0"),
                fogStart = 16f, fogEnd = 60f, exposure = -0.05f, saturation = -20f, contrast = 6f,
                filter = Hex("#D8E0FF"), bloom = 1.4f, vignette = 0.45f, grain = 0.2f,
                spriteTint = Hex("#C8D0E8"), fov = 9f, musicLevel = 0f,
                sparks = 1.2f, breath = 0.7f, wind = 0.5f
            };
            fallBottom = fallMid.Copy("falling (dark)", m => { m.light = Hex("#404A70"); m.lightIntensity = 0.35f; m.ambient = Hex("#141828"); m.fog = Hex("#10131C"); m.exposure = -0.35f; m.vignette = 0.65f; m.spriteTint = Hex("#8C94B8"); m.sparks = 1.6f; m.breath = 1f; m.wind = 0.2f; });
            // Keyed at the abyss anchor, so the route hands over from the fall's dark end to this
            // mood and then to the stage.
            Mood spotlight = fallBottom.Copy("spotlight", m => { m.fov = 0f; m.sparks = 0.3f; m.breath = 0.6f; m.vignette = 0.75f; m.light = Hex("#FFF4D6"); m.lightIntensity = 0.4f; });

            // -- The stage --
            var stageIn = new Mood
            {
                name = "the stage",
                light = Hex("#FFD9A0"), lightIntensity = 1f, ambient = Hex("#3A2C38"),
                fog = Hex("#1A1A22"), fogStart = 22f, fogEnd = 70f,
                exposure = 0.25f, saturation = 22f, contrast = 14f, filter = Hex("#FFE8C8"),
                bloom = 2f, vignette = 0.55f, spriteTint = Hex("#FFE8C8"),
                confetti = 0.6f, applause = 0.45f, musicLevel = 0.9f, fov = 1f
            };
            Mood applause = stageIn.Copy("applause", m =>
            {
                m.exposure = 0.55f; m.bloom = 2.8f; m.applause = 1f; m.confetti = 1.4f;
                m.fov = -2f; m.aberration = 0.25f; m.musicLevel = 0.1f; m.breath = 0.8f;
            });

            // -- Darkness & lights out --
            var nightIn = new Mood
            {
                name = "black night",
                light = Hex("#5A6AB0"), lightIntensity = 0.35f,
                ambient = Hex("#141A33"),
                fog = Hex("#070914"), fogStart = 20f, fogEnd = 75f,
                exposure = -0.15f, saturation = -8f, contrast = 8f, filter = Hex("#A8B8FF"),
                bloom = 1f, vignette = 0.42f, spriteTint = Hex("#9AA8D8"),
                stars = 1f, fireflies = 0.35f, night = 1f, musicLevel = 1f
            };
            Mood pencilNight = nightIn.Copy("pencil chase", m =>
            { m.light = Hex("#7080D0"); m.lightIntensity = 0.5f; m.spriteTint = Hex("#AAB6E4"); m.fireflies = 0.9f; m.bloom = 1.3f; m.night = 0.5f; });
            // Create: lilac and coming alive.
            Mood create = nightIn.Copy("create", m =>
            {
                m.light = Hex("#9088E8"); m.lightIntensity = 0.7f; m.ambient = Hex("#2C2E60"); m.fog = Hex("#141C45");
                m.filter = Hex("#DCD4FF"); m.saturation = 18f; m.bloom = 1.6f; m.spriteTint = Hex("#D4D4F8");
                m.fireflies = 0.8f; m.motes = 0.8f; m.stars = 0.8f; m.night = 0.3f;
            });
            // Dawn is coming: the drawn night lifts — stars ease out through this stretch, then the ascent takes the sky.
            Mood createDawn = create.Copy("create (dawn is coming)", m =>
            { m.light = Hex("#A8B8F4"); m.lightIntensity = 0.9f; m.ambient = Hex("#3C4A84"); m.fog = Hex("#2E3C74"); m.exposure = 0.1f; m.stars = 0.4f; });
            // The three ascent moods are blended by height inside the ascent zone; only
            // ascentBottom and ascentTop also appear as route keys around that zone.
            ascentBottom = createDawn.Copy("ascent (night)", m =>
            {
                m.fov = 2f; m.wind = 0.2f;
            });
            ascentMid = createDawn.Copy("ascent (blue hour)", m =>
            {
                m.light = Hex("#C8A8D8"); m.lightIntensity = 1f; m.ambient = Hex("#8C78A8"); m.fog = Hex("#B58CA0");
                m.filter = Hex("#FFE4F0"); m.exposure = 0.2f; m.spriteTint = Hex("#F0E0F0");
                m.stars = 0.1f; m.fireflies = 0.2f; m.motes = 0.5f; m.wind = 0.35f;
            });
            ascentTop = ascentMid.Copy("ascent (dawn)", m =>
            {
                m.light = Hex("#FFD7A8"); m.lightIntensity = 1.35f; m.ambient = Hex("#F0C8A8"); m.fog = Hex("#FFD7A8");
                m.filter = Hex("#FFF0E0"); m.exposure = 0.35f; m.bloom = 1.9f; m.spriteTint = Hex("#FFF0E4");
                m.stars = 0f; m.fireflies = 0f; m.motes = 0.4f;
            });

            // -- Reality: the morning after, toward what comes next. --
            Mood realityMorning = new Mood
            {
                name = "reality morning",
                light = Hex("#FFE8C8"), lightIntensity = 1.25f, ambient = Hex("#EEDFCC"),
                fog = Hex("#FFE4C0"), fogStart = 30f, fogEnd = 95f,
                exposure = 0.25f, saturation = 6f, contrast = 6f, filter = Hex("#FFF6EC"),
                bloom = 1.1f, vignette = 0.16f, spriteTint = Hex("#FFF6EE"),
                leaves = 0.3f, wind = 0.3f, motes = 0.2f
            };
            Mood internship = realityMorning.Copy("internship", m =>
            {
                m.light = Hex("#E8EEF4"); m.lightIntensity = 1.05f; m.ambient = Hex("#C7CDD4"); m.fog = Hex("#C7CDD4");
                m.exposure = 0.1f; m.saturation = -12f; m.contrast = 10f; m.filter = Hex("#F2F6FA");
                m.spriteTint = Hex("#F0F2F5"); m.leaves = 0.05f; m.crowd = 0.45f; m.wind = 0.15f;
            });
            Mood graduation = new Mood
            {
                name = "graduation",
                light = Hex("#FFE8F0"), lightIntensity = 1.3f, ambient = Hex("#FFD8E4"),
                fog = Hex("#FFE4EC"), fogStart = 28f, fogEnd = 90f,
                exposure = 0.32f, saturation = 12f, contrast = 4f, filter = Hex("#FFF2F6"),
                bloom = 1.4f, vignette = 0.16f, spriteTint = Hex("#FFF4F6"),
                petals = 1.3f, crowd = 0.35f, fov = -1f, wind = 0.15f
            };
            // The open future rides the closing one (no hard cut) — dawn-gold light over pink.
            Mood credits = graduation.Copy("credits", m => { m.light = Hex("#FFE0A8"); m.lightIntensity = 1.35f; m.exposure = 0.4f; m.bloom = 1.8f; m.petals = 0.9f; m.crowd = 0f; m.fov = 0f; });

            // Sets the shadow direction and length that Apply turns into sun rotation and
            // SceneLight2D values; moods never passed to Sun keep their own shadow fields.
            void Sun(Mood m, float angle, float length) { m.shadowAngle = angle; m.shadowLength = length; }
            // Keys may be added in any order, since the whole list is sorted after the last one is
            // added.
            void Key(float x, Mood m) => route.Add((x, m));

            // ==== Anchors ====
            float wallRevealAnchor = anchorX("TRG_KindergartenRunStart", 100f);
            // Each position comes from the caller's function, given a name and a number; only the
            // returned value is used below.
            float napRoomOpen = anchorX("TRG_PrimarySchoolStart", 110f);
            float middleStart = anchorX("TRG_MiddleSchoolStart", 300f);
            float highStart = anchorX("TRG_HighSchoolStart", 520f);
            float collegeLostStart = anchorX("TRG_CollegeLostStart", 800f);

            float transitionStart = anchorX("B_TransitionStart", 1050f);
            float breakingGroundStart = anchorX("TRG_BreakingGroundStart", 1130f);
            float fallStart = anchorX("TRG_FallStart", 1180f);
            float abyssReached = anchorX("TRG_AbyssReached", 1216f);

            float trip = anchorX("Trophy Trip", 1277.6f);
            float lightsOut = anchorX("TRG_BlackNightEnter", 1292.0f);
            float pencilChase = anchorX("TRG_PencilChaseStart", 1322.5f);
            float createStart = anchorX("TRG_CreateStart", 1410f);

            float ascentStart = anchorX("TRG_AscendingStart", 1518f);
            float realityEnter = anchorX("TRG_RealityEnter", 1607f);
            float internshipStart = anchorX("TRG_InternshipStart", 1684f);
            float graduationStart = anchorX("TRG_GraduationStart", 1854f);
            float creditsStart = anchorX("TRG_CreditsStart", 1964f);

            // Mid-world cues follow the authored zone/scene spines.
            float primaryCue = anchorX("CUE_PrimaryEvening", middleStart - 30f);
            // Cue defaults are passed relative to other anchors: if middleStart resolves to 300,
            // the number passed for this cue is 364.
            float middleCue = anchorX("CUE_Possibility", middleStart + 64f);
            float watchedCue = anchorX("CUE_Watched", middleStart + 138f);
            float companionCue = anchorX("CUE_Companion", middleStart + 177f);
            float highCue = anchorX("CUE_ExamStorm", highStart - 14f);
            float higher2 = anchorX("CUE_HighLoop2", highStart + 34f);
            float higher3 = anchorX("CUE_HighLoop3", highStart + 68f);
            float higher4 = anchorX("CUE_HighLoop4", highStart + 102f);
            float higher5 = anchorX("CUE_HighLoop5", highStart + 136f);
            float exam100Cue = anchorX("CUE_Rally", highStart + 170f);
            float exam7Cue = anchorX("CUE_ExamHall", highStart + 225f);
            float chaseCue = anchorX("CUE_GateRun", collegeLostStart - 32f);
            float doorCue = anchorX("CUE_Door", wallRevealAnchor - 6f);

            // These calls come after the moods were copied, so they change only the listed moods
            // themselves.
            Sun(outdoors, -48f, 1.1f);
            Sun(dusk, 62f, 2.3f);
            Sun(primaryDay, -35f, 1f);
            Sun(primaryDusk, 70f, 2.6f);
            Sun(companion, 74f, 2.8f);
            Sun(higherDusk, 64f, 2.2f);
            Sun(examChase, 58f, 2.4f);
            Sun(realityMorning, -62f, 1.9f);
            Sun(graduation, -28f, 1.2f);

            // Keys come in hold-and-ramp pairs: napRoom holds from -50 to 12, then blends into
            // indoor over the next 8 units, so x = 16 gives an even half-way mix.
            Key(-50f, napRoom);
            Key(12f, napRoom);
            Key(20f, indoor);
            Key(50f, indoor);
            Key(57f, outdoors);
            // Positions relative to doorCue let the outdoor-to-door sequence move with that cue: a
            // doorCue of 94 puts outdoors at 76, dusk at 86 and the door at 96.
            Key(doorCue - 18f, outdoors);
            Key(doorCue - 8f, dusk);
            Key(doorCue + 2f, doorwayPause);
            // Blackout is keyed on both sides of the gap up to the primary school start, so the
            // dark holds for that whole stretch.
            Key(wallRevealAnchor + 2f, blackout);
            Key(napRoomOpen - 1f, blackout);
            Key(napRoomOpen + 2f, primaryDay);
            Key(primaryCue - 10f, primaryDay);
            Key(primaryCue + 14f, primaryDusk);
            Key(middleStart - 2f, primaryDusk);
            Key(middleStart + 4f, middleDay);
            Key(middleCue - 2f, middleDay);
            Key(middleCue + 8f, awards);
            Key(watchedCue - 8f, awards);
            // Built here, among the keys, and used only by the keys that follow; the same pattern
            // repeats for the high-school moods below.
            Mood beingWatchedFamilyDark = beingWatched.Copy("the dark (family)", m =>
            { m.exposure = -0.45f; m.vignette = 0.64f; m.saturation = -55f; m.crowd = 0.35f; m.fov = -3f; m.musicLevel = 0.65f; m.heart = 0.35f; });
            Mood beingWatchedQuiet = beingWatchedFamilyDark.Copy("quiet dark", m =>
            { m.crowd = 0f; m.heart = 0f; m.exposure = -0.45f; m.vignette = 0.6f; m.fireflies = 0.25f; m.musicLevel = 0.8f; });
            // Defaults to the companion cue itself when no separate meet anchor resolves.
            float companionMeet = anchorX("CUE_CompanionMeet", companionCue);
            // Halfway from the last loop to the rally, so its keys follow higher5's.
            float micro1 = anchorX("CUE_Micro1", exam100Cue - 17f);
            // From the watched cue, the mood sinks over 30 units into the family dark, holds until
            // just before the companion meeting and then softens into the quiet dark.
            Key(watchedCue, beingWatched);
            Key(watchedCue + 30f, beingWatchedFamilyDark);
            Key(companionMeet - 4f, beingWatchedFamilyDark);
            Key(companionMeet + 3f, beingWatchedQuiet);
            Key(companionMeet + 22f, companion);
            Key(highCue - 2f, companion);
            Key(highStart - 6f, examStorm);
            // The route uses these tick-carrying copies rather than the base high-school moods, so
            // the ticking loop grows from 0.15 to 1 across the countdown keys.
            Mood highDayMood = highDay.Copy("100 days", m => m.tick = 0.15f);
            Mood higherDuskMood = higherDusk.Copy("73 days", m => m.tick = 0.25f);
            Mood higherNightMood = higherNight.Copy("39 days", m => m.tick = 0.35f);
            Mood lightLateMood = lightLate.Copy("17 days", m => { m.tick = 0.5f; m.heart = 0.2f; });
            Mood lightMorningMood = lightMorning.Copy("7 days", m => { m.tick = 0.6f; m.heart = 0.3f; });
            Mood lastDayMood = lightMorning.Copy("no more days", m =>
            {
                m.light = Hex("#E8F0FF"); m.lightIntensity = 1.3f; m.exposure = 0.15f;
                m.saturation = -40f; m.contrast = 30f; m.vignette = 0.62f; m.paper = 2.4f;
                m.crowd = 0.7f; m.tick = 1f; m.heart = 0.9f; m.fov = -4f; m.aberration = 0.3f; m.grain = 0.3f;
            });
            Mood examMood = exam.Copy("the exam", m => { m.writing = 1f; m.tick = 0.4f; m.heart = 0f; m.crowd = 0f; m.musicLevel = 0f; });
            // Each loop cue holds the previous mood until 2 units before it, then ramps over 12
            // units into the next one.
            Key(highStart + 2f, highDayMood);
            Key(higher2 - 2f, highDayMood);
            Key(higher2 + 10f, higherDuskMood);
            Key(higher3 - 2f, higherDuskMood);
            Key(higher3 + 10f, higherNightMood);
            Key(higher4 - 2f, higherNightMood);
            Key(higher4 + 10f, lightLateMood);
            Key(higher5 - 2f, lightLateMood);
            Key(higher5 + 10f, lightMorningMood);
            Key(micro1 - 2f, lightMorningMood);
            Key(micro1 + 4f, lastDayMood);
            Key(exam100Cue - 2f, lastDayMood);
            Key(exam100Cue + 6f, exam100);
            Key(exam7Cue - 4f, exam100);
            Key(exam7Cue + 2f, examMood);
            Key(chaseCue - 4f, examMood);
            Key(chaseCue + 4f, examChase);
            Key(collegeLostStart - 2f, examChase);
            Key(collegeLostStart + 6f, collegeDay);
            Key(transitionStart - 30f, collegeDay);
            Key(transitionStart, trees);
            Key(transitionStart + 14f, collegeRain);
            Key(transitionStart + 30f, collegeRain);
            Key(transitionStart + 34f, collegeHot);
            Key(transitionStart + 44f, collegeHot);
            Key(transitionStart + 48f, collegeMore);
            Key(transitionStart + 58f, collegeMore);
            Key(transitionStart + 64f, collegeLost);
            Key(breakingGroundStart, collegeLost);
            Key(breakingGroundStart + 12f, lostDeep);
            Key(fallStart, lostDeep);
            // A gap of 0.01 makes the switch from lostDeep to the dark end of the fall almost
            // instant where the fall begins.
            Key(fallStart + 0.01f, fallBottom);
            Key(abyssReached, spotlight);
            Key(abyssReached + 8f, stageIn);
            Key(trip - 16f, stageIn);
            Key(trip - 1f, applause);
            // The lights-out mood is a silent copy of blackout, created inline, so music, applause
            // and playground all drop to zero.
            Key(trip + 1f, blackout.Copy("lights out", m => { m.musicLevel = 0f; m.applause = 0f; m.playground = 0f; }));
            // A darker copy of the night mood at exposure -2 sits just before the lights-out
            // anchor, so the night brightens in over the following 8 units.
            Key(lightsOut - 2f, nightIn.Copy("dark", m => { m.exposure = -2f; }));
            Key(lightsOut + 6f, nightIn);
            Key(pencilChase, nightIn);
            Key(pencilChase + 6f, pencilNight);
            Key(createStart - 4f, pencilNight);
            Key(createStart + 4f, create);
            Key(createStart + 70f, create);
            Key(ascentStart - 4f, createDawn);
            // As with the fall, the 0.01 offset turns the step from createDawn to the ascent's
            // night mood into a near cut.
            Key(ascentStart + 0.01f, ascentBottom);
            Key(realityEnter - 0.5f, ascentTop);
            Key(realityEnter + 8f, realityMorning);
            Key(internshipStart - 6f, realityMorning);
            Key(internshipStart + 8f, internship);
            Key(graduationStart - 10f, internship);
            Key(graduationStart + 4f, graduation);
            Key(creditsStart - 4f, graduation);
            Key(creditsStart + 20f, credits);
            // A far key repeats the credits mood so every position past the credits keeps that
            // mood; the loop in Evaluate reaches its route[^1] return only beyond x = 99999.
            Key(99999f, credits);

            // Sorting restores x order after keys were added relative to different anchors; keys
            // with equal x get InverseLerp 0 between them and return the earlier entry of the
            // pair.
            route.Sort((a, b) => a.x.CompareTo(b.x));
            // Start dim so the first frame doesn't flash a daytime grade over menus.
            Current = napRoom;
        }

        /// <summary>
        /// Forwards to Mood.Hex so the route code can use the short name.
        /// </summary>
        internal static Color Hex(string hex) => Mood.Hex(hex);

        /// <summary>Scale for the ambient sound loops.</summary>
        public float AmbienceMute { get; set; } = 1f;

        /// <summary>Mood for a world position: authored tracks first, otherwise the fall/ascent zones and the route.</summary>
        public Mood Evaluate(Vector2 p)
        {
            // Tracks are asked in array order and the first one that reports a mood wins.
            if (authoredTracks is { Length: > 0 })
            {
                foreach (SpatialMoodTrack track in authoredTracks)
                {
                    if (track != null && track.TryEvaluate(p, out Mood fromTrack)) return fromTrack;
                }
                // When no track covers the position, the target is the current smoothed mood, so
                // LateUpdate's blend holds the picture where it is.
                return Current ?? new Mood();
            }

            // Inside the descent fields: pure altitude.
            if (hasFall && p.x >= fallZone.xMin && p.x <= fallZone.xMax + 6f &&
                p.y < fallZone.yMax - 0.5f && p.y > fallZone.yMin - 4f)
            {
                // t runs from 0 at the zone top to 1 at its bottom and clamps outside: positions
                // in the 4-unit band below the zone give t = 1 and fallBottom.
                float t = Mathf.InverseLerp(fallZone.yMax, fallZone.yMin, p.y);
                // The split at 0.45 gives the white-to-memories half the shorter drop: t = 0.3
                // blends fallTop to fallMid at 0.667, and t = 0.725 sits half way from fallMid to
                // fallBottom.
                return t < 0.45f ? Mood.Lerp(fallTop, fallMid, t / 0.45f) : Mood.Lerp(fallMid, fallBottom, (t - 0.45f) / 0.55f);
            }
            // Reached only outside the fall test, so the fall zone wins where the two overlap. The
            // lower edge starts 1.5 units inside the zone and the upper edge reaches 1 unit above
            // it.
            if (hasAscent && p.x >= ascentZone.xMin - 1f && p.x <= ascentZone.xMax + 1.5f &&
                p.y > ascentZone.yMin + 1.5f && p.y < ascentZone.yMax + 1f)
            {
                float t = Mathf.InverseLerp(ascentZone.yMin, ascentZone.yMax, p.y);
                // Equal halves: t = 0.25 is half way from night to blue hour, and t = 0.75 is half
                // way from blue hour to dawn; above the zone top t clamps to 1, giving ascentTop.
                return t < 0.5f ? Mood.Lerp(ascentBottom, ascentMid, t / 0.5f) : Mood.Lerp(ascentMid, ascentTop, (t - 0.5f) / 0.5f);
            }
            float x = p.x;
            // Linear scan for the first key at or beyond x. A position before the first key
            // matches at i = 1, and since InverseLerp clamps to 0 it returns the first key's mood
            // unblended.
            for (int i = 1; i < route.Count; i++)
            {
                if (x <= route[i].x)
                {
                    (float x0, Mood m0) = route[i - 1];
                    (float x1, Mood m1) = route[i];
                    // With keys 12 napRoom and 20 indoor, x = 18 gives InverseLerp = 0.75, so the
                    // blend is three quarters of the way toward indoor.
                    return Mood.Lerp(m0, m1, Mathf.InverseLerp(x0, x1, x));
                }
            }
            return route[^1].mood;
        }

        private void LateUpdate()
        {
            // Without a player nothing is evaluated or applied, so the previous frame's settings
            // stay in place.
            if (player == null) return;
            Vector2 at = player.position;
            Mood target = Evaluate(at);
            // Frame-rate independent easing: at 60 fps the step is 1 - e^-0.05, about 4.9% per
            // frame, and two frames of dt give the same total as one frame of 2dt, because e^-3dt
            // squared is e^-6dt.
            Current = Current == null ? target : Mood.Lerp(Current, target, 1f - Mathf.Exp(-Time.deltaTime * 3f));
            // Current.name follows the target's name, so it reports the mood being approached
            // whatever name the blend carries.
            Current.name = target.name;
            Apply(Current);
        }

        private void Apply(Mood m)
        {
            if (sun != null)
            {
                // Mood light colour and intensity multiply the sun's values captured in Build
                // instead of replacing them.
                sun.color = m.light * sunBaseColor;
                sun.intensity = m.lightIntensity * sunBaseIntensity;
                // Angle from length: at 45° a 1u-tall sprite casts ~1u. Shorter length = higher sun = shorter shadow.
                float alt = Mathf.Clamp(Mathf.Atan2(1f, Mathf.Max(0.2f, m.shadowLength)) * Mathf.Rad2Deg, 16f, 58f);
                // The sign of the shadow angle chooses the side, and its size maps 0..75 onto a
                // yaw of 100..128: an angle of -48 gives about -117.9 and 62 gives about 123.2.
                float azimuth = (m.shadowAngle >= 0f ? 1f : -1f) * Mathf.Lerp(100f, 128f, Mathf.Clamp01(Mathf.Abs(m.shadowAngle) / 75f));
                sun.transform.rotation = Quaternion.Euler(alt, azimuth, 0f);
                // A bright sun casts firmer shadows: intensity 1.35 clamps to the 0.92 maximum,
                // while 0.35 gives about 0.48.
                sun.shadowStrength = Mathf.Lerp(0.45f, 0.92f, Mathf.Clamp01((m.lightIntensity - 0.3f) / 0.8f));
            }
            RenderSettings.ambientLight = m.ambient;
            RenderSettings.fogColor = m.fog;
            RenderSettings.fogStartDistance = m.fogStart;
            RenderSettings.fogEndDistance = m.fogEnd;

            // This combined exposure also drives haze, background and Darkness below, so the
            // brightness slider reaches more than the post grade.
            float exposure = m.exposure + ExposureOverride;
            grading.postExposure.Override(exposure);
            // Saturation and contrast are clamped to ±100 and vignette, grain and aberration to
            // 0..1; bloom intensity is passed unclamped, so values such as 2.8 reach the volume as
            // they are.
            grading.saturation.Override(Mathf.Clamp(m.saturation, -100f, 100f));
            grading.contrast.Override(Mathf.Clamp(m.contrast, -100f, 100f));
            grading.colorFilter.Override(m.filter);
            bloom.intensity.Override(m.bloom);
            vignette.intensity.Override(Mathf.Clamp01(m.vignette));
            grain.intensity.Override(Mathf.Clamp01(m.grain));
            aberration.intensity.Override(Mathf.Clamp01(m.aberration));

            // Only a negative override dims the sprite tint, by powers of two: -1 halves it, while
            // positive values leave it unchanged. Alpha is reset because multiplying a Color
            // scales alpha too.
            Color tint = m.spriteTint * Mathf.Pow(2f, Mathf.Min(0f, ExposureOverride));
            tint.a = 1f;
            // The mid layer takes 40% of the tint over white, so a tint with red 0.5 gives a mid
            // red of 0.8.
            Color midTint = Color.Lerp(Color.white, tint, 0.4f); midTint.a = 1f;
            // Per channel, the larger of 80% ambient and 42% tint, so a dark ambient still leaves
            // the sprites a floor of tint-coloured light.
            Color ambientWash = new(
                Mathf.Max(m.ambient.r * 0.8f, tint.r * 0.42f),
                Mathf.Max(m.ambient.g * 0.8f, tint.g * 0.42f),
                Mathf.Max(m.ambient.b * 0.8f, tint.b * 0.42f), 1f);
            Shader.SetGlobalVector(AmbientId, ambientWash);
            // The second gain is 0.62 divided by the sun's base intensity, floored at 0.5: base 1
            // gives 0.62, base 2 gives 0.31 and base 0.3 gives 1.24.
            Vector4 gains = new(1f, 0.62f / Mathf.Max(0.5f, sunBaseIntensity), 1f, 0f);
            Shader.SetGlobalVector(GainsId, gains);

            OneShotAssets.BandTint unlit = UnlitBands ?? OneShotAssets.BandTint.LegacyUnlit;
            OneShotAssets.BandTint lit = LitBands ?? OneShotAssets.BandTint.DepthLitDefault;
            // Both band presets resolve the same mood colours into foreground and background
            // pairs; each sprite set below takes the lit pair or the unlit pair.
            unlit.Resolve(midTint, tint, m.ambient, m.fog, out Color fg, out Color bg);
            lit.Resolve(midTint, tint, m.ambient, m.fog, out Color fgLit, out Color bgLit);
            Material depthLit = OneShotAssets.DepthLitMaterial;
            foreach (OneShotAssets.RuntimeSet set in OneShotAssets.RuntimeSets)
            {
                // A set counts as depth-lit only when its base material is the very depth-lit
                // material instance; missing parts of a set are skipped.
                bool depthLitSet = set.Base != null && set.Base == depthLit;
                if (set.Mid != null) set.Mid.color = midTint;
                if (set.Foreground != null) set.Foreground.color = depthLitSet ? fgLit : fg;
                if (set.Background != null) set.Background.color = depthLitSet ? bgLit : bg;
            }
            // The exponent is clamped to -8..0, so bright moods never push the haze above the fog
            // colour, and blackout's -6 leaves 1/64 of it; alpha is reset to 0.88 after the
            // multiply.
            Color haze = m.fog * Mathf.Pow(2f, Mathf.Clamp(exposure, -8f, 0f));
            haze.a = 0.88f;
            Shader.SetGlobalVector(AirId, haze);
            Shader.SetGlobalVector(AirRangeId, new Vector4(2.5f, 70f, 0.62f, 0f));

            // Luma weights 0.3, 0.59 and 0.11 reduce the light and tint colours to a single
            // brightness.
            float lampLum = m.light.r * 0.3f + m.light.g * 0.59f + m.light.b * 0.11f;
            float tintLum = tint.r * 0.3f + tint.g * 0.59f + tint.b * 0.11f;
            // Intensity 0.35 or less gives no 2D sun at all, and 1.15 or more gives full strength
            // scaled by the light's luma: a white light at 1.35 gives 1.
            SceneLight2D.SunStrength = Mathf.Clamp01((m.lightIntensity - 0.35f) / 0.8f) * Mathf.Clamp01(lampLum * 1.1f);
            // A white tint gives 1.25 - 1.35 = -0.1, clamped to 0; negative exposure adds 0.6 per
            // unit, so blackout's -6 alone saturates Darkness at 1.
            SceneLight2D.Darkness = Mathf.Clamp01(1.25f - tintLum * 1.35f + Mathf.Max(0f, -exposure) * 0.6f);
            SceneLight2D.SunAngle = m.shadowAngle;
            SceneLight2D.SunLength = m.shadowLength;
            // The 2D lights are given the player's x after all their inputs for this frame are
            // set.
            if (player != null) SceneLight2D.Tick(player.position.x);

            // The camera is looked up again whenever the cached one is missing or disabled, so a
            // camera swap is picked up on the next frame.
            if (view == null || !view.isActiveAndEnabled) view = Camera.main;
            if (view != null)
            {
                view.clearFlags = CameraClearFlags.SolidColor;
                // The clear colour uses the same exposure-scaled fog as the haze, so the empty
                // background matches the distance colour.
                view.backgroundColor = m.fog * Mathf.Pow(2f, Mathf.Clamp(exposure, -8f, 0f));
            }
            if (rig != null)
            {
                rig.FieldOfViewOffset = BaseFieldOfViewOffset + m.fov;
                rig.HeightOffsetExtra = m.height;
            }
            // Created in Build, so Apply relies on Build having run first.
            particles.SetWeights(m);

            float mute = AmbienceMute;
            // Each mood weight is scaled by a fixed per-loop gain and by AmbienceMute: room at
            // weight 0.9 targets 0.45 at full mute scale.
            SetLoop("room", m.room * 0.5f * mute);
            SetLoop("playground", m.playground * 0.55f * mute);
            SetLoop("wind", m.wind * 0.45f * mute);
            SetLoop("rain", m.rainLoop * 0.5f * mute);
            SetLoop("night", m.night * 0.45f * mute);
            SetLoop("crowd", m.crowd * 0.35f * mute);
            SetLoop("applause", m.applause * 0.6f * mute);
            SetLoop("breath", m.breath * 0.4f * mute);
            SetLoop("tick", m.tick * 0.45f * mute);
            SetLoop("writing", m.writing * 0.5f * mute);
            SetLoop("heart", m.heart * 0.5f * mute);
        }

        private void SetLoop(string key, float volume)
        {
            if (!loops.TryGetValue(key, out AudioSource source)) return;
            // Volume moves by at most 0.8 per second toward the target, so fading wind from 0 to
            // 0.45 takes about 0.56 s; unknown keys are ignored.
            source.volume = Mathf.MoveTowards(source.volume, volume, Time.deltaTime * 0.8f);
        }

        /// <summary>Silences a loop at once, without fading.</summary>
        public void CutLoop(string key)
        {
            // Unknown keys are ignored. Apply keeps fading the loop toward its mood level on later
            // frames, so a loop whose target is still above zero ramps back in from silence.
            if (loops.TryGetValue(key, out AudioSource source)) source.volume = 0f;
        }

        /// <summary>
        /// Filled once in Build with one source per loop key; assigning by key means a repeated key
        /// would replace the earlier source in the map.
        /// </summary>
        private readonly Dictionary<string, AudioSource> loops = new();
    }
}
