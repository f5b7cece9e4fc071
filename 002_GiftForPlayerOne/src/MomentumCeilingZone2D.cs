using UnityEngine;

namespace GiftForPlayerOne
{
    // Enter only chooses a stage profile; the level keeps the profile's ceiling afterwards, so
    // leaving the zone would let momentum climb unchecked. This zone keeps deciding every frame
    // from above the cap: it bleeds the run back down to the cap it entered with, nothing more.
    [RequireComponent(typeof(Collider2D))]
    public sealed class MomentumCeilingZone2D : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float speedCeiling = 2f;
        /// <summary>
        /// Leaving this at 0 keeps the speed at its current value, so nothing comes down.
        /// </summary>
        [Tooltip("Must exceed the momentum controller's acceleration, or the speed never comes down.")]
        [SerializeField, Min(0f)] private float deceleration = 6f;

        public float SpeedCeiling => speedCeiling;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Whole-body overlap, like every other story reaction zone in this project.
            SpeedMomentumController momentum = other.GetComponentInParent<SpeedMomentumController>();
            // Returns early at or below the ceiling, so the zone never speeds anyone up.
            if (momentum == null || momentum.CurrentSpeed <= speedCeiling)
            {
                return;
            }

            // Step per physics tick: for example 6 × 0.02 = 0.12 each tick, never dropping below
            // the ceiling.
            momentum.SetMomentum(Mathf.Max(speedCeiling, momentum.CurrentSpeed - deceleration * Time.fixedDeltaTime));
        }
    }
}
