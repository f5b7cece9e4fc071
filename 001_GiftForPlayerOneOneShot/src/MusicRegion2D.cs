/*
 * Turns music regions placed along the walk into the sorted MusicCue list that MusicDirector hands
 * to MusicRegionTracker. Each enabled component adds itself to a shared static registry and leaves
 * it when disabled. ExecuteAlways keeps that registry current in edit mode too. Collect rebuilds
 * the caller's list from the registry on every call, reusing one cached MusicCue per component so
 * a cue keeps its identity while its index moves. Next and Previous scan the same registry to find
 * neighbours by position.
 */
namespace GiftForPlayerOne.OneShot
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>Marks a string field as the name of a music clip.</summary>
    public sealed class MusicClipNameAttribute : PropertyAttribute
    {
    }

    /// <summary>A stretch of the walk's musical score: from this component's x
    /// (to its right) up to the next enabled region. One component per region,
    /// placed by the scene author: the region is geometry you can see and drag in
    /// the Scene view.</summary>
    [ExecuteAlways]
    [AddComponentMenu("Gift For Player One/Music Region 2D")]
    public sealed class MusicRegion2D : MonoBehaviour
    {
        public const string RootName = "ONESHOT_Music";
        /// <summary>
        /// Shared by every instance. Collect, Next and Previous read it, and its order breaks ties
        /// in Collect between equal-x regions that have different parents.
        /// </summary>
        static readonly List<MusicRegion2D> active = new List<MusicRegion2D>();

        [Tooltip("The piece for this region (Resources/Music). Empty = silence. " +
                 "The same piece as the region before simply continues.")]
        [MusicClipName, SerializeField]
        private string clip;

        [Tooltip("Seconds into the piece when entering this region going forward. " +
                 "Walking back in resumes where it was left.")]
        [Min(0f), SerializeField]
        private float startTime;

        [Tooltip("Volume of the piece in this region (before the mood's music level and story mutes).")]
        [Range(0f, 1.5f), SerializeField]
        private float volume = 0.8f;

        [Tooltip("Seconds to crossfade into this region (the previous piece fades out over the same time).")]
        [Min(0f), SerializeField]
        private float fade = 2.5f;

        [Tooltip("For the director: what the music does here. Not used by the game.")]
        [TextArea(1, 3), SerializeField]
        private string note;

        public static IReadOnlyList<MusicRegion2D> Active
        {
            get { return active; }
        }

        public string Clip
        {
            get { return clip; }
            set { clip = value; }
        }

        public float StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public float Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public float Fade
        {
            get { return fade; }
            set { fade = value; }
        }

        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        public bool IsSilence
        {
            // Null and empty both count as silence. Collect turns either one into a null cue clip,
            // which MusicDirector.Decide treats as a fade out.
            get { return string.IsNullOrEmpty(clip); }
        }

        public float X
        {
            // World x, so a region nested under a moved parent moves with it. Collect reads this
            // again on every call.
            get { return transform.position.x; }
        }

        private void OnEnable()
        {
            // Keeps the registry free of duplicates even if OnEnable runs twice without an
            // OnDisable in between.
            if (!active.Contains(this))
            {
                active.Add(this);
            }
        }

        private void OnDisable()
        {
            active.Remove(this);
        }

        // True if the loaded scene already carries an authored music group.
        public static bool SceneIsAuthored()
        {
            // Includes inactive regions, so a scene whose regions are all disabled still counts as
            // authored.
            return GameObject.Find(RootName) != null || Object.FindAnyObjectByType<MusicRegion2D>(FindObjectsInactive.Include) != null;
        }

        /// <summary>Flattens active authored regions into ordered cue objects.
        /// Stable cue instances let the director remap its hearing id when a new
        /// region changes the sorted positions.</summary>
        public static void Collect(IReadOnlyList<MusicRegion2D> lines, List<MusicCue> into,
            Dictionary<MusicRegion2D, MusicCue> cache)
        {
            // The list is rebuilt from scratch, so a caller that holds indices into it must remap
            // them afterwards, as MusicDirector.Refresh does by calling IndexOf on the cached
            // cues.
            into.Clear();
            for (int i = 0; i < lines.Count; i++)
            {
                MusicRegion2D line = lines[i];
                // Destroyed components compare equal to null under Unity's overloaded equality and
                // are skipped, as are inactive or disabled ones.
                if (line == null || !line.isActiveAndEnabled)
                {
                    continue;
                }
                MusicCue cue;
                // Reusing the cached instance keeps reference identity across calls, which the
                // director needs to find its region again after a re-sort.
                if (!cache.TryGetValue(line, out cue))
                {
                    cache[line] = cue = new MusicCue();
                }
                cue.x = line.X;
                cue.clip = line.IsSilence ? null : line.clip;
                cue.start = line.startTime;
                cue.volume = line.volume;
                cue.fade = line.fade;
                cue.source = line;
                // Insertion sort by x. The cue goes before the first entry with a greater x, or
                // before an equal-x entry that is a later sibling under the same parent. Example:
                // with [0, 5 (sibling 3)], a cue at 5 with sibling index 1 gets at = 1, giving [0,
                // new, 5].
                int at = into.Count;
                for (int j = 0; j < into.Count; j++)
                {
                    MusicCue probe = into[j];
                    if (probe.x > cue.x ||
                        (probe.x == cue.x && IsLater(((MusicRegion2D)probe.source).transform, line.transform)))
                    {
                        at = j;
                        break;
                    }
                }
                into.Insert(at, cue);
            }
        }

        private static bool IsLater(Transform a, Transform b)
        {
            // Different parents give false, so sibling index only orders regions that share a
            // parent.
            return a.parent == b.parent && a.GetSiblingIndex() > b.GetSiblingIndex();
        }

        /// <summary>The nearest enabled region strictly to the right of this one.</summary>
        public MusicRegion2D Next()
        {
            MusicRegion2D next = null;
            foreach (MusicRegion2D other in active)
            {
                // Requires a strictly greater X, so a region at the same x as this one is never
                // returned as Next.
                if (other == null || other == this || !other.isActiveAndEnabled || other.X <= X)
                {
                    continue;
                }
                if (next == null || other.X < next.X)
                {
                    next = other;
                }
            }
            return next;
        }

        public MusicRegion2D Previous()
        {
            MusicRegion2D prev = null;
            foreach (MusicRegion2D other in active)
            {
                // Mirrors Next: only regions with a strictly smaller X qualify, and the largest of
                // them wins.
                if (other == null || other == this || !other.isActiveAndEnabled || other.X >= X)
                {
                    continue;
                }
                if (prev == null || other.X > prev.X)
                {
                    prev = other;
                }
            }
            return prev;
        }
    }
}
