using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    // A positioned mood: the mood itself plus where it applies and how it hands over to the next one.
    //
    // The marker may ride an existing cue, trigger or zone. Deleting the marker never touches that object.
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [AddComponentMenu("Gift For Player One/Spatial Mood Marker")]
    public sealed class SpatialMoodMarker : MonoBehaviour
    {
        [SerializeField] Mood mood = new Mood();

        [Tooltip("Optional: an existing cue / trigger / zone this mood is tied to. The marker moves with it; deleting the marker never touches it.")]
        [SerializeField] Transform follow;
        [Tooltip("Where the marker sits in the followed object's local space.")]
        [SerializeField] Vector3 followOffset;

        [Tooltip("Blend progress (0-1) from this marker to the next one in the track. Unused on the last marker.")]
        [SerializeField] AnimationCurve transitionToNext = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        // True when the marker is riding somebody else's object.
        public bool IsBorrowed => follow != null;
        public Transform Follow => follow;
        public Vector3 FollowOffset => followOffset;

        // Where the mood is: the followed object when there is one, otherwise the marker itself.
        public Vector3 Position => follow != null
            ? (followOffset != Vector3.zero ? follow.TransformPoint(followOffset) : follow.position)
            : transform.position;

        // A marker that is switched off, or whose object is not in the hierarchy, says nothing.
        public bool IsLive => enabled && gameObject.activeInHierarchy;

        /// <summary>
        /// Null is replaced by a fresh Mood, so Mood is never null.
        /// </summary>
        public Mood Mood { get => mood; set => mood = value ?? new Mood(); }
        public AnimationCurve TransitionToNext { get => transitionToNext; set => transitionToNext = value; }

        // Following a new target keeps the marker where it is: the offset is taken from its current place.
        public void SetFollow(Transform target)
        {
            var world = Position;
            follow = target;
            // The offset is in the target's local space, so the marker follows the target's
            // rotation and scale too.
            followOffset = target != null ? target.InverseTransformPoint(world) : Vector3.zero;
            // The marker's own transform is kept at the mood position so it sits where it applies.
            transform.position = world;
        }

        public void SetFollow(Transform target, Vector3 localOffset)
        {
            follow = target;
            followOffset = target != null ? localOffset : Vector3.zero;
            // With no target the offset is discarded and the marker stays at its own position.
            transform.position = Position;
        }

        public void SetPosition(Vector3 world)
        {
            // Without a target only the transform moves; the offset is left unchanged.
            if (follow != null) followOffset = follow.InverseTransformPoint(world);
            transform.position = world;
        }
    }
}
