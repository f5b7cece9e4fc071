using UnityEngine;

namespace GiftForPlayerOne
{
    public static class JumpArcValidator
    {
        public const float DefaultHeightSafetyRatio = 0.75f;
        public const float DefaultWidthSafetyRatio = 0.75f;
        public const float DefaultHorizontalClearance = 0.25f;

        /// <summary>
        /// Maximum jump height expressed as a safety ratio of the configured jump envelope.
        /// </summary>
        public static float SafeMaximumHeight(float jumpHeight, float safetyRatio = DefaultHeightSafetyRatio)
        {
            // A negative jump height counts as 0, and the ratio is clamped to 0..1; for example 2
            // × 0.75 = 1.5.
            return Mathf.Max(0f, jumpHeight) * Mathf.Clamp01(safetyRatio);
        }

        /// <summary>
        /// Conservative horizontal space available above an obstacle during a held jump.
        /// clearance is centre-to-centre travel allowance beyond the player's own (body) width.
        /// </summary>
        public static float SafeMaximumObstacleWidth(
            float minimumSpeed,
            float timeToApex,
            float airControl,
            float playerWidth,
            float widthSafetyRatio = DefaultWidthSafetyRatio,
            float clearance = DefaultHorizontalClearance)
        {
            // Up and back down takes 2 × timeToApex. For example, speed 4, apex 0.5, air control 1
            // and ratio 0.75 give 3.
            float horizontalTravel = Mathf.Max(0f, minimumSpeed)
                * Mathf.Max(0f, timeToApex)
                * 2f
                * Mathf.Clamp01(airControl)
                * Mathf.Clamp01(widthSafetyRatio);

            // Never negative: for example 3 − 0.5 width − 0.25 clearance = 2.25, and a shortfall
            // becomes 0.
            return Mathf.Max(0f, horizontalTravel - Mathf.Max(0f, playerWidth) - Mathf.Max(0f, clearance));
        }

        public static bool IsSafelyJumpable(
            float obstacleHeight,
            float obstacleWidth,
            float jumpHeight,
            float timeToApex,
            float minimumSpeed,
            float airControl,
            float playerWidth)
        {
            // Uses the default safety ratios and clearance; both height and width must pass.
            return obstacleHeight <= SafeMaximumHeight(jumpHeight)
                && obstacleWidth <= SafeMaximumObstacleWidth(
                    minimumSpeed,
                    timeToApex,
                    airControl,
                    playerWidth);
        }
    }
}
