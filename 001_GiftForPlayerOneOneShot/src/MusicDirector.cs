namespace GiftForPlayerOne.OneShot
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>One stretch of the walk: the clip that plays while the player is past
    /// its x. <c>clip</c> null means silence.</summary>
    public sealed class MusicCue
    {
        public float x;
        public string clip;
        /// <summary>Seconds in, when entering this region going forward.</summary>
        public float start;
        public float volume;
        public float fade;
        /// <summary>The authored MusicRegion2D this row came from, if any.</summary>
        public Object source;
    }

    /// <summary>"Where is the player" with hysteresis and a dwell, so walking back
    /// and forth over a boundary does not flip the piece every few frames.
    ///
    /// A move waits <see cref="Dwell"/> seconds — or until the player is a
    /// <see cref="Margin"/> past the boundary — before the region changes.
    /// The first crossing out of "no region" is immediate.  Held as data so the
    /// rule is tested without a running scene.</summary>
    public sealed class MusicRegionTracker
    {
        public const float Dwell = 0.4f;
        public const float Margin = 1.5f;

        public int Region { get; private set; } = -1;
        public int Pending { get { return pending; } }

        private int pending = -1;
        private float pendingFor;

        /// <summary>The index of the region the player is in at x, or -1 before the
        /// first one: a row covers everything to the right of its x up to the next
        /// row — the last row covers the rest of the world.</summary>
        public static int RegionAt(IReadOnlyList<MusicCue> cues, float x)
        {
            int found = -1;
            for (int i = 0; i < cues.Count; i++)
            {
                if (x >= cues[i].x)
                {
                    found = i;
                }
            }
            return found;
        }

        /// <summary>Feeds one frame.  Returns true when the region changed.</summary>
        public bool Step(IReadOnlyList<MusicCue> cues, float x, float dt, out int next, out bool forward)
        {
            next = -1;
            forward = false;
            int at = RegionAt(cues, x);
            // Leaving "no region" (start, or after a rebuild lost the old row) commits at once
            // with no dwell, and counts as forward.
            if (Region < 0 && at >= 0)
            {
                next = at;
                forward = true;
                Commit(at);
                return true;
            }
            if (at != Region)
            {
                // A different candidate restarts the dwell timer, so flickering between two
                // neighbours never accumulates time toward either.
                if (at != pending)
                {
                    pending = at;
                    pendingFor = 0f;
                }
                pendingFor += dt;
                // Moving forward the boundary is the new row's x; moving back it is the current
                // row's x, so Margin is measured from the line actually crossed.
                float heldX = at > Region
                    ? cues[at].x
                    : Region >= 0 ? cues[Region].x : x;
                // Either 0.4 s spent continuously out of the region, or more than 1.5 units past
                // the line, commits the change.
                bool committed = pendingFor > Dwell || Mathf.Abs(x - heldX) > Margin;
                if (committed)
                {
                    next = at;
                    forward = at > Region;
                    Commit(at);
                    return true;
                }
                return false;
            }
            // Back inside the current region: any half-counted move is forgotten.
            pending = -1;
            return false;
        }

        private void Commit(int region)
        {
            Region = region;
            pending = -1;
        }

        /// <summary>Carries a hearing through a rebuild of the list: the ids are
        /// indices into it, and the list re-sorts whenever a region is added.</summary>
        public void Remap(int region, int pendingRegion)
        {
            Region = region;
            pending = pendingRegion;
        }
    }

    /// <summary>
    /// The whole walk's music: two audio sources crossfading, two pieces at most,
    /// one set of regions. The regions are added with <see cref="AddCue"/> or, once
    /// <see cref="UseSceneLines"/> is called, collected from the authored
    /// <see cref="MusicRegion2D"/> components.
    ///
    /// Which piece plays is a function of the player's x and nothing else.  Walking
    /// out of a piece and back resumes it where it was left.
    /// </summary>
    public sealed class MusicDirector : MonoBehaviour
    {
        /// <summary>
        /// Keyed by clip name, so two regions sharing one piece share one resume point.
        /// </summary>
        private readonly Dictionary<string, float> resumeAt = new Dictionary<string, float>();
        private readonly MusicRegionTracker tracker = new MusicRegionTracker();
        private readonly List<MusicCue> cues = new List<MusicCue>();
        private readonly Dictionary<MusicRegion2D, MusicCue> lineCues =
            new Dictionary<MusicRegion2D, MusicCue>();
        private AudioSource a;
        private AudioSource b;
        private AudioSource active;
        private float targetA;
        private float targetB;
        private float rawA;
        private float rawB;
        private bool sorted;
        private bool sceneLines;
        private float master = 1f;
        private float rateA = 1f;
        /// <summary>
        /// Each source keeps its own rate, so the outgoing piece fades over the new region's fade
        /// time independently of the incoming one.
        /// </summary>
        private float rateB = 1f;

        /// <summary>Overall music level, set from outside.</summary>
        public float Level { get; set; } = 1f;

        /// <summary>Music muting. Multiplies Level.</summary>
        public float Mute { get; set; } = 1f;

        public string Playing
        {
            get { return active != null && active.clip != null && active.isPlaying ? active.clip.name : "(silence)"; }
        }

        /// <summary>The region the player was last judged to be in, for tests.</summary>
        public int Region
        {
            get { return tracker.Region; }
        }

        public bool UsesSceneLines
        {
            get { return sceneLines; }
        }

        /// <summary>The source of the region currently judged active, or none; for tests.</summary>
        public Object CurrentSource
        {
            // Bounds-checked because the list can shrink between ticks while authored regions are
            // disabled.
            get { return tracker.Region >= 0 && tracker.Region < cues.Count ? cues[tracker.Region].source : null; }
        }

        private void Awake()
        {
            a = Make("Music A");
            b = Make("Music B");
            active = a;
        }

        private AudioSource Make(string n)
        {
            AudioSource s = gameObject.AddComponent<AudioSource>();
            s.playOnAwake = false;
            s.loop = true;
            s.volume = 0f;
            // Priority 0 is the highest in Unity, so music voices are the last to be culled.
            s.priority = 0;
            return s;
        }

        /// <summary>Fixed-build route: adds a region by code; the list is re-sorted
        /// by x on the next tick.</summary>
        public void AddCue(float x, string clip, float start = 0f, float volume = 0.8f, float fade = 2.5f)
        {
            cues.Add(new MusicCue { x = x, clip = clip, start = start, volume = volume, fade = fade });
            sorted = false;
        }

        /// <summary>The walk is authored: start the region list empty and collect the
        /// authored MusicRegion2Ds every tick.</summary>
        public void UseSceneLines()
        {
            sceneLines = true;
            cues.Clear();
        }

        private void Refresh()
        {
            if (!sceneLines)
            {
                if (!sorted)
                {
                    cues.Sort((p, q) => p.x.CompareTo(q.x));
                    sorted = true;
                }
                return;
            }
            // Remember the cue objects, not indices: Collect re-sorts and may insert rows, and the
            // same MusicCue instance is then found again by IndexOf.
            MusicCue oldCue = tracker.Region >= 0 && tracker.Region < cues.Count ? cues[tracker.Region] : null;
            MusicCue oldPendingCue = tracker.Pending >= 0 && tracker.Pending < cues.Count ? cues[tracker.Pending] : null;
            MusicRegion2D.Collect(MusicRegion2D.Active, cues, lineCues);
            tracker.Remap(
                oldCue != null ? cues.IndexOf(oldCue) : -1,
                oldPendingCue != null ? cues.IndexOf(oldPendingCue) : -1);
        }

        public void Tick(float playerX)
        {
            Refresh();
            int next;
            bool forward;
            // Unscaled time, so fades and the dwell keep running while the game is paused or
            // slowed.
            if (tracker.Step(cues, playerX, Time.unscaledDeltaTime, out next, out forward))
            {
                Enter(next, forward);
            }
            // The master level moves at 0.6 per second at most, so a mute takes up to about 1.7 s.
            master = Mathf.MoveTowards(master, Level * Mute, Time.unscaledDeltaTime * 0.6f);
            Fade(a);
            Fade(b);
        }

        private void Enter(int next, bool forward)
        {
            MusicCue region = next >= 0 ? cues[next] : null;
            string current = active != null && active.isPlaying && active.clip != null ? active.clip.name : null;
            if (current != null)
            {
                // Save the outgoing piece's position before deciding, so Decide can already resume
                // from it.
                resumeAt[current] = active.time;
            }

            float startAt;
            Action action = Decide(region, current, forward, resumeAt, out startAt);
            switch (action)
            {
                case Action.FadeOut:
                    // With no region at all, a fixed 1.5 s fade-out is used.
                    SetTarget(active, 0f, region != null ? region.fade : 1.5f);
                    return;

                case Action.Continue:
                    SetTarget(active, region.volume, region.fade);
                    return;
            }

            AudioClip clip = OneShotAssets.Clip("Music/" + region.clip);
            if (clip == null)
            {
                return; // a typo in a cue must not cost the scene its bed
            }
            // The idle source takes the new piece; the old one fades out on its own and stops when
            // silent.
            AudioSource fresh = active == a ? b : a;
            SetTarget(active, 0f, region.fade);
            fresh.clip = clip;
            // Keeps the start at least one second before the clip's end, so a stale or oversized
            // start still plays something.
            fresh.time = Mathf.Clamp(startAt, 0f, clip.length - 1f);
            // The new piece's fade starts from zero, discarding any level left from its previous
            // use.
            if (fresh == a)
            {
                rawA = 0f;
            }
            else
            {
                rawB = 0f;
            }
            fresh.volume = 0f;
            fresh.Play();
            SetTarget(fresh, region.volume, region.fade);
            active = fresh;
        }

        public enum Action
        {
            FadeOut,
            Continue,
            Switch,
        }

        /// <summary>The rule, as data: a region with no clip is silence; the piece
        /// already playing just continues; anything else is a switch — coming forward
        /// it starts at the region's start time, going back it resumes where it was
        /// left.</summary>
        public static Action Decide(MusicCue to, string current, bool forward,
            IReadOnlyDictionary<string, float> resumeAt, out float startAt)
        {
            startAt = 0f;
            if (to == null || to.clip == null)
            {
                return Action.FadeOut;
            }
            if (to.clip == current)
            {
                return Action.Continue;
            }
            float saved;
            startAt = !forward && resumeAt.TryGetValue(to.clip, out saved) ? saved : to.start;
            return Action.Switch;
        }

        private void SetTarget(AudioSource s, float volume, float fade)
        {
            float current = s == a ? rawA : rawB;
            // Rate is units per second chosen so the move lasts about the fade time; both floors
            // at 0.05 guard against a zero fade and a zero-length move.
            float rate = Mathf.Max(0.05f, Mathf.Abs(volume - current) / Mathf.Max(0.05f, fade));
            if (s == a)
            {
                targetA = volume;
                rateA = rate;
            }
            else
            {
                targetB = volume;
                rateB = rate;
            }
        }

        private void Fade(AudioSource s)
        {
            float target = s == a ? targetA : targetB;
            float rate = s == a ? rateA : rateB;
            float raw = s == a ? rawA : rawB;
            raw = Mathf.MoveTowards(raw, target, rate * Time.unscaledDeltaTime);
            if (s == a)
            {
                rawA = raw;
            }
            else
            {
                rawB = raw;
            }
            // The raw fade and the master level stay separate, so changing Level never disturbs a
            // crossfade in progress.
            s.volume = raw * master;
            // Stops only once both the level and the target are zero, recording the position so
            // walking back can resume it.
            if (raw <= 0f && s.isPlaying && target <= 0f)
            {
                if (s.clip != null)
                {
                    resumeAt[s.clip.name] = s.time;
                }
                s.Stop();
            }
        }

        public void CutAll()
        {
            // Sets levels straight to zero without saving resume points.
            targetA = targetB = 0f;
            rawA = rawB = 0f;
            a.Stop();
            b.Stop();
        }
    }
}
