/*
 * Moves a companion object alongside the player in LateUpdate. It holds still until the player's x
 * reaches the start line, then eases with SmoothDamp toward a point offset from the player, with a
 * sine sway added. In Vanish mode it deactivates itself once the player is past the release line.
 * In Lead mode its target x is capped at that line, and when the player gets close enough it
 * switches permanently to being carried and is pinned to the player.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// A Scene-local companion that paces alongside the player and either
    /// vanishes past a release line or leads the way to it, where it is
    /// caught and carried by the player.
    /// </summary>
    public sealed class PaceCompanion : MonoBehaviour
    {
        public enum Release
        {
            Vanish,
            Lead,
        }

        [SerializeField]
        private Transform player;

        [SerializeField]
        private Release release;

        [SerializeField]
        private Vector3 offset = new(-1.2f, 0f, 1.2f);

        [SerializeField]
        private float startX;

        [Tooltip(
            "Optional Scene anchor: when set, its X replaces Start X (where the companion starts keeping pace)."
        )]
        [SerializeField]
        private Transform startAnchor;

        [SerializeField]
        private float releaseX = 10f;

        [Tooltip(
            "Optional Scene anchor: when set, its X replaces Release X (Vanish: where it disappears; Lead: where it is caught)."
        )]
        [SerializeField]
        private Transform releaseAnchor;

        public float StartX =>
            startAnchor != null ? startAnchor.position.x : startX;

        public float ReleaseX =>
            releaseAnchor != null ? releaseAnchor.position.x : releaseX;

        [SerializeField]
        [Min(0f)]
        private float sway = 0.5f;

        [SerializeField]
        [Min(0.01f)]
        private float swayPeriod = 3f;

        [SerializeField]
        [Min(0.01f)]
        private float smoothTime = 0.25f;

        [SerializeField]
        private Vector3 carriedOffset = new(0.25f, 0.55f, -0.3f);

        private Vector3 velocity;
        private float phase;
        private bool carried;

        public bool Carried => carried;

        private void Awake()
        {
            // Derives the sway phase from the offset, so companions with different offsets bob out
            // of step; the default offset gives -1.2 + 1.2 × 1.7 = 0.84.
            phase = offset.x + offset.z * 1.7f;
            // Only a Lead companion with a start anchor is snapped to the start line on load.
            if (release == Release.Lead && startAnchor != null)
                transform.position = new Vector3(
                    StartX + offset.x,
                    transform.position.y,
                    transform.position.z
                );
        }

        private void LateUpdate()
        {
            if (player == null)
                return;
            if (carried)
            {
                transform.position = player.position + carriedOffset;
                return;
            }
            float x = player.position.x;
            float start = StartX;
            float end = ReleaseX;
            if (x < start)
                return;
            if (release == Release.Vanish && x > end)
            {
                gameObject.SetActive(false);
                return;
            }
            // One full sway every swayPeriod seconds with amplitude sway. The target Z comes from
            // offset alone, not from the player.
            float bob = Mathf.Sin((Time.time + phase) * Mathf.PI * 2f / swayPeriod) * sway;
            var target = new Vector3(x + offset.x + bob, player.position.y + offset.y, offset.z);
            if (release == Release.Lead)
            {
                // Lead toward the release line; once the player reaches it,
                // the companion is caught.
                target.x = Mathf.Min(x + offset.x, end);
                // Catch needs the player within 0.9 of the line and within 2.5 vertically of the
                // companion's current height. With releaseX 10 and offset.x -1.2, a player at 8
                // gives a target x of 6.8, and catching becomes possible from x 9.1.
                if (
                    x >= end - 0.9f
                    && Mathf.Abs(player.position.y + offset.y - transform.position.y) < 2.5f
                )
                {
                    // Carried from here on, at a smaller scale.
                    carried = true;
                    // The scale shrinks only once, because carried is never cleared afterwards.
                    transform.localScale *= 0.45f;
                    return;
                }
            }
            transform.position = Vector3.SmoothDamp(
                transform.position,
                target,
                ref velocity,
                smoothTime
            );
        }
    }
}
