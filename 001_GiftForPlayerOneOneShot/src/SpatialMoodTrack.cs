using System;
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// One dimension of positional mood control.
    ///
    /// The marker list order, not the markers' names, is the blend order. The
    /// markers' coordinates on the selected axis must follow that order,
    /// increasing or decreasing, so two adjacent markers define a
    /// deterministic one-dimensional blend between their moods.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SpatialMoodTrack : MonoBehaviour
    {
        public enum PositionAxis { X, Y }

        [SerializeField]
        private PositionAxis axis;

        /// <summary>A legacy ordered mood anchored to a transform.</summary>
        [Serializable]
        public sealed class Keyframe
        {
            public Transform anchor;
            public Mood mood = new Mood();

            /// <summary>Shape of the blend from this key toward the next.
            /// Linear by default.</summary>
            public AnimationCurve transitionToNext =
                AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        [Tooltip("Optional spatial override area. Without an area this track applies everywhere.")]
        [SerializeField]
        private BoxCollider2D area;

        [Tooltip("Expand the area's minimum X/Y edges. Negative values shrink it.")]
        [SerializeField]
        private Vector2 minimumPadding;

        [Tooltip("Expand the area's maximum X/Y edges. Negative values shrink it.")]
        [SerializeField]
        private Vector2 maximumPadding;

        [Tooltip("The moods in blend order. This list, not names or coordinates, defines which markers blend into each other.")]
        [SerializeField]
        private List<SpatialMoodMarker> markers = new List<SpatialMoodMarker>();

        /// <summary>Legacy keys, used only while the marker list is empty.
        /// Not shown in the inspector.</summary>
        [SerializeField, HideInInspector]
        private List<Keyframe> keyframes = new List<Keyframe>();

        /// <summary>Reused every query so evaluation produces no per-frame
        /// garbage.</summary>
        [NonSerialized]
        private readonly List<SpatialMoodMarker> live = new List<SpatialMoodMarker>();

        public PositionAxis Axis => axis;
        public BoxCollider2D Area => area;
        public IReadOnlyList<SpatialMoodMarker> Markers => markers;
        public IReadOnlyList<Keyframe> LegacyKeyframes => keyframes;

        /// <summary>True only for an old track whose marker list is empty.</summary>
        public bool UsesLegacyKeys => markers.Count == 0 && keyframes.Count > 0;

        public void AddKeyframe(Transform anchor, Mood mood)
        {
            keyframes.Add(new Keyframe
            {
                anchor = anchor,
                mood = mood ?? new Mood()
            });
        }

        /// <summary>Create a strict list-order boundary. The index, not sort
        /// order, defines which two live markers blend.</summary>
        public void InsertMarker(int index, SpatialMoodMarker marker)
        {
            markers.Insert(Mathf.Clamp(index, 0, markers.Count), marker);
        }

        public bool RemoveMarker(SpatialMoodMarker marker)
        {
            return markers.Remove(marker);
        }

        public int IndexOf(SpatialMoodMarker marker)
        {
            return markers.IndexOf(marker);
        }

        /// <summary>Remove now-null entries after scene cleanup.</summary>
        public int RemoveMissingMarkers()
        {
            // Unity's overloaded == treats destroyed markers as null, so entries whose objects
            // were deleted are removed too.
            return markers.RemoveAll(m => m == null);
        }

        public void ClearLegacyKeyframes()
        {
            keyframes.Clear();
        }

        public float Coordinate(Vector3 position)
        {
            return axis == PositionAxis.X ? position.x : position.y;
        }

        /// <summary>
        /// Legacy keys count only while the marker list is empty; otherwise the count is the live
        /// markers gathered by the last CollectLive call.
        /// </summary>
        private int KeyCount => UsesLegacyKeys ? keyframes.Count : live.Count;

        private float KeyCoordinate(int i)
        {
            if (UsesLegacyKeys)
                return Coordinate(keyframes[i].anchor.position);
            // live[], not the serialized order: a hidden marker is skipped
            // outright, on both sides of a boundary.
            return Coordinate(live[i].Position);
        }

        private Mood KeyMood(int i)
        {
            return UsesLegacyKeys ? keyframes[i].mood : live[i].Mood;
        }

        private AnimationCurve KeyCurve(int i)
        {
            return UsesLegacyKeys ? keyframes[i].transitionToNext : live[i].TransitionToNext;
        }

        /// <summary>Serialized order, hidden markers dropped. Shared by
        /// evaluation and validation so a key is checked exactly when it is
        /// evaluated.</summary>
        private void CollectLive()
        {
            live.Clear();
            // Null and hidden markers are skipped but the relative order of the rest is kept, so
            // list order still defines every boundary.
            for (int i = 0; i < markers.Count; i++)
                if (markers[i] != null && markers[i].IsLive)
                    live.Add(markers[i]);
        }

        /// <summary>The component's own reused buffer — no copy, no garbage.
        /// The caller must not keep the reference across calls.</summary>
        public IReadOnlyList<SpatialMoodMarker> LiveMarkers()
        {
            // Call again before each use; any later query clears and refills this same list.
            CollectLive();
            return live;
        }

        /// <summary>A copy for callers that keep the collection, so they must
        /// not alias the reused buffer above.</summary>
        public List<SpatialMoodMarker> LiveMarkersCopy()
        {
            CollectLive();
            return new List<SpatialMoodMarker>(live);
        }

        /// <summary>
        /// The live marker immediately after <paramref name="marker"/> in list
        /// order, or null.
        /// </summary>
        public SpatialMoodMarker NextLive(SpatialMoodMarker marker)
        {
            CollectLive();
            int at = live.IndexOf(marker);
            return at >= 0 && at + 1 < live.Count ? live[at + 1] : null;
        }

        /// <summary>The live marker immediately before <paramref name="marker"/>
        /// in list order, or null.</summary>
        public SpatialMoodMarker PreviousLive(SpatialMoodMarker marker)
        {
            CollectLive();
            int at = live.IndexOf(marker);
            return at > 0 ? live[at - 1] : null;
        }

        public Mood FirstMood()
        {
            // Validation guarantees at least one key with a non-null mood, so index 0 is safe
            // afterwards.
            if (ValidationError() != null) return null;
            return KeyMood(0);
        }

        public string ValidationError()
        {
            // Collected first so the checks and the coordinate walk below see the same live keys
            // that evaluation will use.
            CollectLive();
            if (UsesLegacyKeys)
            {
                foreach (Keyframe key in keyframes)
                {
                    if (key == null || key.anchor == null || key.mood == null)
                        return "Every keyframe needs an Anchor and Mood.";
                }
            }
            else
            {
                if (live.Count == 0)
                    return "Add at least one mood marker.";
                foreach (SpatialMoodMarker m in live)
                    if (m.Mood == null)
                        return "Every marker needs a Mood.";
            }

            int count = KeyCount;
            float start = KeyCoordinate(0);
            // Direction comes from first versus last key, so a single key or equal endpoints
            // counts as increasing.
            float direction = KeyCoordinate(count - 1) >= start ? 1f : -1f;

            for (int i = 1; i < count; i++)
            {
                // Equal neighbouring coordinates pass, giving a zero-width step. For keys at 0, 5,
                // 3 the direction is +1 and 3 - 5 gives -2, which is rejected.
                float delta = (KeyCoordinate(i) - KeyCoordinate(i - 1)) * direction;
                if (delta < 0f) return
                    "Markers must follow list order along the selected axis (increasing or decreasing).";
            }

            return null;
        }

        public bool TryGetBounds(out Vector2 min, out Vector2 max)
        {
            if (area == null)
            {
                min = max = Vector2.zero;
                return false;
            }

            // Taking absolute components of the rotated half-axes gives the axis-aligned box
            // around a rotated or scaled collider. A box of size 2x2 turned 45 degrees has an
            // extent of about 1.414 on each axis.
            Vector3 center = area.transform.TransformPoint(area.offset);
            Vector3 right = area.transform.TransformVector(new Vector3(area.size.x * 0.5f, 0f, 0f));
            Vector3 up = area.transform.TransformVector(new Vector3(0f, area.size.y * 0.5f, 0f));
            Vector2 extent = new Vector2(
                Mathf.Abs(right.x) + Mathf.Abs(up.x),
                Mathf.Abs(right.y) + Mathf.Abs(up.y));

            // Padding is subtracted at the minimum and added at the maximum, so a positive value
            // grows the box on that side.
            min = (Vector2)center - extent - minimumPadding;
            max = (Vector2)center + extent + maximumPadding;
            return true;
        }

        /// <summary>
        /// Returns true only while this component and its GameObject are active.
        /// Disabling a track removes its base participant automatically.
        /// </summary>
        public bool TryEvaluate(Vector2 position, out Mood mood)
        {
            mood = null;
            // isActiveAndEnabled is false on both a disabled component and an inactive GameObject.
            if (!isActiveAndEnabled) return false;
            return TryEvaluateIgnoringEnabled(position, out mood);
        }

        /// <summary>
        /// Evaluates this track's spatial result without using its enabled
        /// state.
        /// </summary>
        public bool TryEvaluateIgnoringEnabled(Vector2 position, out Mood mood)
        {
            mood = null;
            if (ValidationError() != null) return false;
            // Only points strictly outside the bounds are excluded; the edges belong to the area.
            if (TryGetBounds(out Vector2 min, out Vector2 max) &&
                (position.x < min.x || position.x > max.x ||
                 position.y < min.y || position.y > max.y))
            {
                return false;
            }

            int count = KeyCount;
            float value = Coordinate(position);
            float start = KeyCoordinate(0);
            float last = KeyCoordinate(count - 1);
            float direction = last >= start ? 1f : -1f;

            // The first key at or beyond the position along the direction closes the segment.
            // Positions before the first key make InverseLerp clamp to 0 on segment one, which
            // gives the first mood.
            for (int i = 1; i < count; i++)
            {
                float thisCoordinate = KeyCoordinate(i);
                if ((value - thisCoordinate) * direction <= 0f)
                {
                    // For keys at 0 and 10 and a value of 4, the fraction is 0.4 before the curve
                    // is applied.
                    float fraction = Mathf.InverseLerp(
                        KeyCoordinate(i - 1),
                        thisCoordinate,
                        value);

                    AnimationCurve curve = KeyCurve(i - 1);
                    // Curves that leave 0..1 are clamped, so overshoot never extrapolates the
                    // moods. An empty curve falls back to linear.
                    if (curve != null && curve.length > 0)
                        fraction = Mathf.Clamp01(curve.Evaluate(fraction));

                    Mood a = KeyMood(i - 1);
                    Mood b = KeyMood(i);
                    mood = Mood.Lerp(a, b, fraction);
                    return true;
                }
            }

            Mood lastMood = KeyMood(count - 1);
            // Past the last key the result is a copy of the last mood, so callers never receive
            // the key's own instance.
            mood = lastMood.Copy(lastMood.name, null);
            return true;
        }
    }
}
