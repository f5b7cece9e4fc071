using System;
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Rabbit Sprite Lab, made data (<c>docs/rabbit-sprite.html</c>).
    ///
    /// Before this there were two morph tables that had to agree:
    /// <c>RabbitSprite.ClipIndex</c> resolved a clip NAME to a sheet index and
    /// <c>RabbitAnimator.ResolveMotion</c> kept a second &quot;clip-&gt;motion-&gt;sheet&quot;
    /// table for audio. They agreed today, but every new canonical row had to be
    /// typed twice.
    ///
    /// Now a clip is one row of <see cref="clips"/> (frames in the sheet), and a
    /// performance is one row of <see cref="performances"/> (which clip each
    /// behaviour plays + its tune). Rebasing the animation to a different sheet
    /// layout is a Project inspector edit; Sprite Lab still emits the sheet, which
    /// frames form each row, and when Auto can answer honestly.
    ///
    /// Lookups ignore case, matching the old switches and <c>string.Equals(name,
    /// &quot;Fall&quot;, OrdinalIgnoreCase)</c>.
    ///
    /// The fallbacks are the sheet's own: a clip a sheet lacks is played as Run,
    /// and a performance nobody authored is Normal. <see cref="Default"/> is that
    /// table, so the game plays exactly as it did before on a sheet with no
    /// profile of its own.
    /// </summary>
    [CreateAssetMenu(menuName = "A Gift for Player One/Rabbit Animation Profile",
                     fileName = "RabbitAnimationProfile")]
    public sealed class RabbitAnimationProfile : ScriptableObject
    {
        /// <summary>
        /// Name a clip resolves to when a sheet lacks the requested one; Validate warns when a
        /// non-empty clip table has no row by this name.
        /// </summary>
        public const string FallbackRunClip = "Run";

        /// <summary>
        /// Idle counterpart of FallbackRunClip, checked the same way by Validate.
        /// </summary>
        public const string FallbackIdleClip = "Idle";

        /// <summary>
        /// Forceable on every sheet: MakeClip forces forceable true for this id even though the
        /// built-in row is not an acting clip.
        /// </summary>
        public const string UnconditionalLookClip = "look";

        /// <summary>
        /// Default fps and flipPeriod for clips, default idleFps for performances, and the divisor
        /// in IdlePhaseScale, so changing it moves all four.
        /// </summary>
        public const float IdleBaseFps = 1.6f;

        /// <summary>
        /// Lookups are rebuilt, never serialized; a null here is what sends the first Find call
        /// into RebuildLookup.
        /// </summary>
        [NonSerialized]
        Dictionary<string, Clip> clipLookup;
        [NonSerialized]
        Dictionary<string, Performance> performanceLookup;

        /// <summary>Where a project's own profile sits under Resources.</summary>
        public const string ResourcesPath = "Animation/RabbitAnimationProfile";

        /// <summary>
        /// Statics survive a domain-less play mode entry, which is why ResetStatics clears all
        /// three.
        /// </summary>
        static RabbitAnimationProfile cachedDefault;
        static RabbitAnimationProfile cachedResource;
        /// <summary>
        /// Separate from cachedResource so a missing Resources asset is searched for only once, not
        /// on every Shared access.
        /// </summary>
        static bool lookedForResource;

        public Clip FindClip(string id)
        {
            // A null id becomes the empty key, which RebuildLookup never stores, so null and empty
            // both return null.
            return LookupClips().TryGetValue(id ?? "", out var c) ? c : null;
        }

        public Performance FindPerformance(string id)
        {
            return LookupPerformances().TryGetValue(id ?? "", out var p) ? p : null;
        }

        Dictionary<string, Clip> LookupClips()
        {
            // A count mismatch catches rows added or removed in code without a RebuildLookup call;
            // edits that keep the count, such as renaming an id, still need an explicit rebuild.
            if (clipLookup == null || builtClipCount != clips.Count)
                RebuildLookup();
            return clipLookup;
        }

        Dictionary<string, Performance> LookupPerformances()
        {
            if (performanceLookup == null || builtPerformanceCount != performances.Count)
                RebuildLookup();
            return performanceLookup;
        }

        /// <summary>
        /// Call after editing the lists in code. The Inspector path doesn't need it:
        /// Unity re-runs OnValidate whenever something here is serialized
        /// (code edits stop at save, and so does a per-frame rebuild nobody asked for).
        /// </summary>
        public void RebuildLookup()
        {
            // Case-insensitive keys: "run" and "Run" find the same row.
            clipLookup = new Dictionary<string, Clip>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in clips)
            {
                // Null rows and unnamed rows are skipped, and with duplicate ids the later row
                // overwrites the earlier one, so the last duplicate wins at lookup time.
                if (c != null && !string.IsNullOrEmpty(c.id))
                    clipLookup[c.id] = c;
            }
            performanceLookup = new Dictionary<string, Performance>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in performances)
            {
                if (p != null && !string.IsNullOrEmpty(p.id))
                    performanceLookup[p.id] = p;
            }
            // Recorded after both dictionaries are built so LookupClips and LookupPerformances see
            // a consistent snapshot.
            builtClipCount = clips.Count;
            builtPerformanceCount = performances.Count;
        }

        void OnEnable()
        {
            RebuildLookup();
        }

        void OnValidate()
        {
            RebuildLookup();
            // Editor-time integrity belongs on the asset, next to the problem. Same findings the
            // import pipeline and the Sprite Lab tab see — one list, one voice.
            var findings = Validate();
            // Each finding becomes its own warning with the asset as context, so clicking it
            // selects the asset.
            for (var i = 0; i < findings.Count; i++)
                Debug.LogWarning($"[Rabbit Animation Profile] '{name}': {findings[i]}", this);
        }

        // --- integrity ---------------------------------------------------
        // The list is a checklist, not a gate: the runtime falls back to the
        // base clips for anything unavailable and its hardening tests pin that.
        // So these are findings to show, warn about and pin in tests.

        /// <summary>What's wrong with this table: every finding is readable text,
        /// empty when the table is exactly coherent with itself.</summary>
        public List<string> Validate()
        {
            // Findings only, never exceptions: a faulty table still loads and plays through the
            // fallbacks.
            var issues = new List<string>();
            if (clips.Count == 0)
                issues.Add("no states defined: every performance would fall back to Run / Idle.");

            // Clips: unique names, runnable coordinates. Unlike the old morph table
            // (where an out-of-range index resolved as unavailable), an out-of-range
            // ROW is a contradiction by construction — count must be >= 1 — and so
            // is an event frame outside the row's own cycle. What stays checkable is
            // whether the row fits a sheet THIS asset is describing, and that's
            // sheetLength.
            var clipIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Checks against clipIds as filled by the clip loop above, so it must only run after
            // that loop has finished.
            void Ref(string performance, string field, string clip)
            {
                if (string.IsNullOrEmpty(clip))
                {
                    issues.Add($"performance '{performance}': {field} is empty.");
                    return;
                }
                if (!clipIds.Contains(clip))
                    issues.Add($"performance '{performance}': {field} names '{clip}', which is not a state here.");
            }

            foreach (var c in clips)
            {
                if (c == null) { issues.Add("a state entry is null."); continue; }
                if (string.IsNullOrEmpty(c.id)) { issues.Add("a state has no name."); continue; }
                // The duplicate is reported but validation still continues for it; lookups will
                // resolve to the later row.
                if (!clipIds.Add(c.id))
                    issues.Add($"duplicate state '{c.id}'.");
                // Half a pair is a typo, not a sentence. HasFrames wins over the pair
                // in FrameAt/HasFrames paths, so it is never a runtime hole either —
                // but a half-set pair in an asset file still reads as a state that
                // means nothing.
                if (!c.HasFrames && ((c.pairA >= 0) != (c.pairB >= 0)))
                    issues.Add($"state '{c.id}': only half of the alternate pair is set.");
                if (!c.HasFrames && !c.IsPair && c.count < 1)
                    issues.Add($"state '{c.id}': count is {c.count}; it needs at least one frame.");
                if (!c.HasFrames && !c.IsPair && c.start < 0)
                    issues.Add($"state '{c.id}': start is negative.");
                // Example: Run has start 2 and count 6, so last = 2 + 6 - 1 = 7. Count is clamped
                // to at least 1, which matches Length.
                int last = c.IsPair ? Mathf.Max(c.pairA, c.pairB) : c.start + Mathf.Max(1, c.count) - 1;
                if (!c.HasFrames && last >= sheetLength)
                    issues.Add($"state '{c.id}': frame {last} is past the sheet ({sheetLength} frames).");
                if (c.HasFrames)
                {
                    foreach (var f in c.frames)
                    {
                        if (f < 0) issues.Add($"state '{c.id}': an explicit frame is negative.");
                        if (f >= sheetLength)
                            issues.Add($"state '{c.id}': frame {f} is past the sheet ({sheetLength} frames).");
                    }
                }
                // Event frames are offsets into the cycle, not sheet frames, so they are bounded
                // by Length and not by sheetLength.
                if (c.eventFrames != null)
                    foreach (var e in c.eventFrames)
                        if (e < 0 || e >= c.Length)
                            issues.Add($"state '{c.id}': an event frame is outside the {c.Length}-frame cycle.");
                // A speed-driven clip takes its rate from the player's speed, and a one-frame clip
                // never advances, so fps only matters for the remaining clips.
                if (!c.speedDriven && c.Length > 1 && c.fps <= 0f)
                    issues.Add($"state '{c.id}': fps is {c.fps}; it would never advance.");
                // Without explicit event frames, stepA / stepB are the footsteps and
                // must fall inside the cycle.
                if (c.eventFrames == null || c.eventFrames.Length == 0)
                {
                    // Negative step values mean no step, so only the upper bound is checked.
                    if (c.stepA >= c.Length || c.stepB >= c.Length)
                        issues.Add($"state '{c.id}': a step frame is outside the {c.Length}-frame cycle.");
                }
                if (c.flip == FlipMode.Alternate && c.flipPeriod <= 0f)
                    issues.Add($"state '{c.id}': flipPeriod is {c.flipPeriod}.");
            }

            var performanceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in performances)
            {
                if (p == null) { issues.Add("a performance entry is null."); continue; }
                if (string.IsNullOrEmpty(p.id)) { issues.Add("a performance has no name."); continue; }
                if (!performanceIds.Add(p.id))
                    issues.Add($"duplicate performance '{p.id}'.");
                Ref(p.id, "runClip", p.runClip);
                Ref(p.id, "idleClip", p.idleClip);
                Ref(p.id, "fallClip", p.fallClip);
                // Applied to every performance, including ones whose run clip is a single frame.
                if (p.runRate <= 0f)
                    issues.Add($"performance '{p.id}': runRate is {p.runRate}; the run would never advance.");
                if (p.idleFps <= 0f)
                    issues.Add($"performance '{p.id}': idleFps is {p.idleFps}.");
            }

            // The two names the engine falls back TO. Not sheet constants: they are
            // how an unauthored clip or performance resolves (FallbackRunClip /
            // FallbackIdleClip / Normal). Missing one is a table that cannot answer
            // a missing sheet or profile entry — the crisp finding Sprite Lab shows.
            if (clipIds.Count > 0 && !clipIds.Contains(FallbackRunClip))
                issues.Add($"no '{FallbackRunClip}' state to fall back to.");
            if (clipIds.Count > 0 && !clipIds.Contains(FallbackIdleClip))
                issues.Add($"no '{FallbackIdleClip}' state to fall back to.");
            // Checked against the Baseline string the resolver returns when nothing is authored at
            // a position.
            if (performanceIds.Count > 0 && !performanceIds.Contains("Normal"))
                issues.Add("no 'Normal' performance to fall back to.");
            return issues;
        }

        // --- the shared profile ------------------------------------------

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            // Static caches are cleared before the scene loads, so play mode never reuses a
            // profile from a previous session or a destroyed instance.
            cachedDefault = null;
            cachedResource = null;
            lookedForResource = false;
        }

        /// <summary>The project's profile from Resources, or the built-in table when there is none.</summary>
        public static RabbitAnimationProfile Shared => LoadShared() ?? Default;

        static RabbitAnimationProfile LoadShared()
        {
            if (cachedResource != null)
                return cachedResource;
            // Stays true after a failed load, so a project without a profile falls through to
            // Default without calling Resources.Load again.
            if (lookedForResource)
                return null;
            lookedForResource = true;
            cachedResource = Resources.Load<RabbitAnimationProfile>(ResourcesPath);
            return cachedResource;
        }

        /// <summary>The built-in table, created once.</summary>
        public static RabbitAnimationProfile Default
        {
            get
            {
                // Unity's overloaded null check also recreates the built-in table if the instance
                // was destroyed.
                if (cachedDefault == null)
                {
                    // Runtime instance with no asset behind it, so BuildDefault's contents are
                    // never saved.
                    cachedDefault = CreateInstance<RabbitAnimationProfile>();
                    cachedDefault.name = "Rabbit Animation Profile (built-in)";
                    cachedDefault.BuildDefault();
                }
                return cachedDefault;
            }
        }

        /// <summary>Fills this asset with the built-in sheet layout and performances.</summary>
        public void BuildDefault()
        {
            // Pair rows need the acting sheet and are not forceable; count 2 only keeps the data
            // in step with Length.
            Clip Pair(string id, int a, int b)
            {
                return new Clip
                {
                    id = id,
                    pairA = a,
                    pairB = b,
                    count = 2,
                    requiresActingSheet = true,
                    forceable = false
                };
            }

            // Replaces any authored rows, so calling this on a project asset discards its edits.
            clips = new List<Clip>
            {
                MakeClip(FallbackIdleClip, 0, 2, acting: false),
                MakeClip(FallbackRunClip, 2, 6, acting: false, speed: true, stepA: 1, stepB: 4),
                MakeClip("Jump", 8, 1, acting: false),
                MakeClip("Fall", 9, 1, acting: false),
                MakeClip("Down", 10, 1, acting: false),
                MakeClip(UnconditionalLookClip, 11, 1, acting: false),
                MakeClip("LookAround", 11, 1, acting: false, flip: FlipMode.Alternate, gated: true),
                MakeClip("Breathe", 12, 2, 0.9f),
                MakeClip("HappyRun", 14, 6, speed: true, stepA: 1, stepB: 4),
                MakeClip("TimidRun", 20, 6, speed: true, stepA: 1, stepB: 4),
                MakeClip("TiredRun", 26, 6, speed: true, stepA: 1, stepB: 4),
                MakeClip("SprintRun", 32, 6, speed: true, stepA: 1, stepB: 4),
                MakeClip("LookDown", 38, 1),
                MakeClip("lookback", 39, 1, flip: FlipMode.FaceBack),
                MakeClip("crouch", 40, 1),
                MakeClip("wide", 41, 1),
                MakeClip("frown", 42, 1),
                MakeClip("smile", 43, 1),
                MakeClip("wave", 44, 2, 3f),
                Pair("HappyIdle", 43, 0),
                Pair("AmazedIdle", 41, 0)
            };

            performances = new List<Performance>
            {
                MakePerformance("Normal"),
                MakePerformance("LookDown", fallClip: "LookDown"),
                MakePerformance("Happy", "HappyRun", "HappyIdle"),
                MakePerformance("Amazed", "HappyRun", "AmazedIdle"),
                MakePerformance("Timid", "TimidRun", "frown", runRate: 0.85f, stepVolume: 0.14f),
                MakePerformance("Tired", "TiredRun", "Breathe", runRate: 0.85f, idleFps: 0.8f),
                MakePerformance("Sprint", "SprintRun", runRate: 1.25f, intensityRate: 0.6f, stepVolume: 0.32f),
                MakePerformance("Frown", idleClip: "frown")
            };

            // Rebuilt immediately because BuildDefault replaces the lists wholesale, and a caller
            // could otherwise match the old counts.
            RebuildLookup();
        }

        // --- the data the asset persists --------------------------------

        [Tooltip("Frame range the acting states start at. Used for validation and warnings.")]
        public int actingStartFrame = 12;

        /// <summary>
        /// Gates Available for the acting and full-sheet clips; it is independent of sheetLength,
        /// which only Validate reads.
        /// </summary>
        [Tooltip("A sheet at least this long has the acting frames (every shipped sheet has 46).")]
        public int actingSheetMinLength = 46;

        [Tooltip("Frames in a shipped sheet. Used to warn about references past the end.")]
        public int sheetLength = 46;

        public List<Clip> clips = new List<Clip>();
        public List<Performance> performances = new List<Performance>();

        /// <summary>
        /// -1 never equals a list count, so the first lookup always builds.
        /// </summary>
        [NonSerialized]
        int builtClipCount = -1;
        [NonSerialized]
        int builtPerformanceCount = -1;

        /// <summary>
        /// Steps only apply to speed-driven clips; other clips always get -1.
        /// </summary>
        internal static Clip MakeClip(string id, int start, int count, float fps = IdleBaseFps,
            bool acting = true, bool speed = false, int stepA = -1, int stepB = -1,
            FlipMode flip = FlipMode.None, float flipPeriod = IdleBaseFps, bool gated = false)
        {
            return new Clip
            {
                id = id,
                start = start,
                count = count,
                fps = fps,
                requiresActingSheet = acting,
                needsFullSheet = gated,
                speedDriven = speed,
                stepA = speed ? stepA : -1,
                stepB = speed ? stepB : -1,
                forceable = (acting && !speed) || id == UnconditionalLookClip || id == "LookAround",
                forcedPoseName = id.ToLowerInvariant(),
                flip = flip,
                flipPeriod = flipPeriod
            };
        }

        internal static Performance MakePerformance(string id, string runClip = FallbackRunClip,
            string idleClip = FallbackIdleClip, string fallClip = "Fall", float runRate = 1f,
            float intensityRate = 0f, float stepVolume = 0.22f, float idleFps = IdleBaseFps)
        {
            return new Performance
            {
                id = id,
                runClip = runClip,
                idleClip = idleClip,
                fallClip = fallClip,
                runRate = runRate,
                intensityRate = intensityRate,
                stepVolume = stepVolume,
                idleFps = idleFps
            };
        }

        /// <summary>A contiguous range in the sheet, or an alternate pair.</summary>
        [Serializable]
        public sealed class Clip
        {
            /// <summary>The name the director uses (Idle / Run / Wide / breathe ...). Lookup ignores case.</summary>
            [Tooltip("The name the director uses (Idle / Run / Wide / breathe ...). Lookup ignores case.")]
            public string id = "";

            /// <summary>First frame of a contiguous range.</summary>
            [Tooltip("First frame of a contiguous range.")]
            public int start;

            /// <summary>How many frames the range has. Ignored when the alternate pair is set.</summary>
            [Tooltip("How many frames the range has. Ignored when the alternate pair is set.")]
            public int count = 1;

            /// <summary>Explicit sheet frame indices, in playback order. When set, overrides the range and alternate pair.</summary>
            [Tooltip("Explicit sheet frame indices, in playback order. When set, overrides the range and alternate pair.")]
            public int[] frames = Array.Empty<int>();

            /// <summary>
            /// A two-frame state that is not contiguous (the happy idle is 43 then 0). -1 = unused.
            /// </summary>
            [Tooltip("A two-frame state that is not contiguous (the happy idle is 43 then 0). -1 = unused.")]
            public int pairA = -1;

            /// <summary>
            /// pairB is used only when pairA is also set; see IsPair.
            /// </summary>
            [Tooltip("A two-frame state that is not contiguous (the happy idle is 43 then 0). -1 = unused.")]
            public int pairB = -1;

            /// <summary>A locomotion state: its rate follows the player's speed.</summary>
            [Tooltip("A locomotion state: its rate follows the player's speed.")]
            public bool speedDriven;

            /// <summary>Frames per second when this state is held as a one-shot pose (breathe 0.9, wave 3).</summary>
            [Tooltip("Frames per second when this state is held as a one-shot pose (breathe 0.9, wave 3).")]
            public float fps = IdleBaseFps;

            /// <summary>Offsets inside the cycle that put a foot down (Run uses 1 and 4). -1 = no step.</summary>
            [Tooltip("Offsets inside the cycle that put a foot down (Run uses 1 and 4). -1 = no step.")]
            public int stepA = -1;

            [Tooltip("Offsets inside the cycle that put a foot down (Run uses 1 and 4). -1 = no step.")]
            public int stepB = -1;

            /// <summary>Offsets inside the cycle that emit a footstep. When set, overrides stepA / stepB.</summary>
            [Tooltip("Offsets inside the cycle that emit a footstep. When set, overrides stepA / stepB.")]
            public int[] eventFrames = Array.Empty<int>();

            /// <summary>Whether HoldPose / ForcedPose can select this clip.</summary>
            [Tooltip("Whether HoldPose / ForcedPose can select this clip.")]
            public bool forceable = true;

            /// <summary>
            /// Optional exact ForcedPose name for compatibility with legacy case-sensitive
            /// commands. Empty = use clip lookup.
            /// </summary>
            [Tooltip("Optional exact ForcedPose name for compatibility with legacy case-sensitive commands. Empty = use clip lookup.")]
            public string forcedPoseName;

            public FlipMode flip;
            public float flipPeriod = IdleBaseFps;
            /// <summary>
            /// Not set by the factories, so every built-in clip keeps 0.5.
            /// </summary>
            public float flipDuty = 0.5f;

            /// <summary>Only plays on a sheet long enough to have the acting frames (12 and up).</summary>
            [Tooltip("Only plays on a sheet long enough to have the acting frames (12 and up).")]
            public bool requiresActingSheet = true;

            /// <summary>
            /// Even without the acting frames, this pose still needs a full sheet (the
            /// old 'lookaround' did).
            /// </summary>
            [Tooltip("Even without the acting frames, this pose still needs a full sheet (the old 'lookaround' did).")]
            public bool needsFullSheet;

            public bool IsPair => pairA >= 0 && pairB >= 0;
            public bool HasFrames => frames != null && frames.Length > 0;

            /// <summary>
            /// A clip always has at least one frame, even with count 0 or negative.
            /// </summary>
            public int Length => HasFrames ? frames.Length : (IsPair ? 2 : Mathf.Max(1, count));

            public int FrameAt(int index)
            {
                // Wraps negative indexes as well. Example: with Length 6, index -1 gives 5 and
                // index 7 gives 1.
                var i = ((index % Length) + Length) % Length;
                if (!HasFrames)
                    return IsPair ? (i == 0 ? pairA : pairB) : start + i;
                return frames[i];
            }

            public bool HasStepEvent(int index)
            {
                // Compares the raw index, not one wrapped into the cycle, so callers pass an
                // offset inside the cycle.
                if (eventFrames != null && eventFrames.Length > 0)
                    return Array.IndexOf(eventFrames, index) >= 0;
                // Both steps default to -1, so a non-negative index never fires on a clip without
                // steps.
                return index == stepA || index == stepB;
            }

            /// <summary>
            /// Whether this state can play on a sheet of <paramref name="sheetLength"/>:
            /// every frame in range, and the acting-only states withheld on short sheets.
            /// </summary>
            public bool Available(int sheetLength, int actingMinLength)
            {
                if (string.IsNullOrEmpty(id)) return false;
                if (requiresActingSheet && sheetLength < actingMinLength) return false;
                if (needsFullSheet && sheetLength < actingMinLength) return false;
                if (HasFrames)
                {
                    foreach (var f in frames)
                        if (f < 0 || f >= sheetLength) return false;
                    return true;
                }
                if (IsPair)
                    return pairA >= 0 && pairB >= 0 && pairA < sheetLength && pairB < sheetLength;
                // Example: start 40 with count 6 on a 46-frame sheet fits, because 46 <= 46.
                return start >= 0 && start + Mathf.Max(1, count) <= sheetLength;
            }
        }

        /// <summary>
        /// How a clip faces: as drawn, turned to the back, or alternating.
        /// </summary>
        public enum FlipMode
        {
            None,
            FaceBack,
            Alternate
        }

        /// <summary>What a performance plays, and its tune. What used to be the <c>switch</c> in RabbitSprite.</summary>
        [Serializable]
        public sealed class Performance
        {
            /// <summary>RabbitSprite.Feeling by name: Normal / Happy / Timid / Tired / Sprint / Amazed / Frown / LookDown.</summary>
            [Tooltip("RabbitSprite.Feeling by name: Normal / Happy / Timid / Tired / Sprint / Amazed / Frown / LookDown.")]
            public string id = "";

            public string runClip = FallbackRunClip;
            public string idleClip = FallbackIdleClip;

            /// <summary>The state this performance falls in.</summary>
            public string fallClip = "Fall";

            /// <summary>Multiplier on the run cycle rate.</summary>
            [Tooltip("Multiplier on the run cycle rate.")]
            public float runRate = 1f;

            /// <summary>Extra run rate from Intensity (Sprint uses 0.6).</summary>
            [Tooltip("Extra run rate from Intensity (Sprint uses 0.6).")]
            public float intensityRate;

            public float stepVolume = 0.22f;

            /// <summary>Cycles per second of this performance's idle state (Tired breathes at half speed: 0.8).</summary>
            [Tooltip("Cycles per second of this performance's idle state (Tired breathes at half speed: 0.8).")]
            public float idleFps = IdleBaseFps;

            /// <summary>
            /// Factor the motor applies to the clip's row fps to run at this performance's
            /// cadence. 1 when the cadence is the motor's, which is every performance
            /// that leaves it untouched.
            /// </summary>
            public float IdlePhaseScale => idleFps / IdleBaseFps;
        }
    }
}
