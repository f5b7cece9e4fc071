/*
 * Follows a target in LateUpdate, which runs after the frame's Update calls. The camera's x eases
 * toward the target's x plus an offset, and can be held no lower than leftLimit. The camera's y
 * moves only once the target leaves a vertical dead zone, and then eases toward the zone's edge
 * rather than its centre. ApplyFollowSettings retunes offsets and damping at runtime. ShiftBy
 * moves the camera directly, and the following smoothing then eases it back toward the target.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    public sealed class CameraFollow2D : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private float horizontalOffset = 3f;
        [SerializeField] private float verticalOffset = 1.5f;
        [SerializeField, Min(0.01f)] private float horizontalDamping = 0.12f;
        [SerializeField, Min(0.01f)] private float verticalDamping = 0.18f;
        [SerializeField, Min(0f)] private float verticalDeadZone = 0.2f;
        [SerializeField] private bool clampLeft = true;
        [SerializeField] private float leftLimit;

        private float horizontalVelocity;
        private float verticalVelocity;

        private void LateUpdate()
        {
            if (target == null)
            {
                return;
            }

            float desiredX = target.position.x + horizontalOffset;
            if (clampLeft)
            {
                desiredX = Mathf.Max(leftLimit, desiredX);
            }

            Vector3 cameraPosition = transform.position;
            cameraPosition.x = Mathf.SmoothDamp(cameraPosition.x, desiredX, ref horizontalVelocity, horizontalDamping);

            float targetY = target.position.y + verticalOffset;
            float yDelta = targetY - cameraPosition.y;
            if (Mathf.Abs(yDelta) > verticalDeadZone)
            {
                // Aims at the near edge of the dead zone: with camera y 0, target y 1 and a zone
                // of 0.2, yDelta is 1 and the aim is 0.8, so the target settles 0.2 from centre.
                float adjustedTargetY = targetY - Mathf.Sign(yDelta) * verticalDeadZone;
                cameraPosition.y = Mathf.SmoothDamp(cameraPosition.y, adjustedTargetY, ref verticalVelocity, verticalDamping);
            }
            else
            {
                // Clearing the stored velocity stops leftover SmoothDamp speed from carrying into
                // the next move once the target leaves the zone again.
                verticalVelocity = 0f;
            }

            transform.position = cameraPosition;
        }

        public void ApplyFollowSettings(float xOffset, float yOffset, float xDamping, float yDamping, float yDeadZone)
        {
            horizontalOffset = xOffset;
            verticalOffset = yOffset;
            // Clamped to the same floors that the inspector Min attributes enforce on the
            // serialized fields.
            horizontalDamping = Mathf.Max(0.01f, xDamping);
            verticalDamping = Mathf.Max(0.01f, yDamping);
            verticalDeadZone = Mathf.Max(0f, yDeadZone);
        }

        /// <summary>
        /// Changes the follow target. Pass null to stop following.
        /// </summary>
        public void SetTarget(Transform followTarget)
        {
            target = followTarget;
        }

        /// <summary>
        /// Immediate world-space position offset for staged camera gags.
        /// Pass the negated delta to restore.
        /// </summary>
        public void ShiftBy(Vector3 delta)
        {
            transform.position += delta;
        }
    }
}
