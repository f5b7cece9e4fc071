/*
 * Holds the player's running speed and keeps it within minimumSpeed and maximumSpeed after every
 * change. Tick eases it toward passiveTargetSpeed, while AddMomentum, LoseMomentum and SetMomentum
 * change it directly under the same clamp.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    public sealed class SpeedMomentumController : MonoBehaviour
    {
        [Header("Momentum")]
        [SerializeField, Min(0f)] private float startingSpeed = 4f;
        [SerializeField, Min(0f)] private float minimumSpeed = 0.75f;
        [SerializeField, Min(0f)] private float maximumSpeed = 10f;
        [SerializeField, Min(0f)] private float acceleration = 5f;
        [SerializeField, Min(0f)] private float passiveTargetSpeed = 5f;

        public float CurrentSpeed { get; private set; }
        public float MinimumSpeed => minimumSpeed;
        public float MaximumSpeed => maximumSpeed;

        private void Awake() { ResetMomentum(); }

        public void ResetMomentum() { CurrentSpeed = Mathf.Clamp(startingSpeed, minimumSpeed, maximumSpeed); }

        public void Tick(float deltaTime)
        {
            // Moves at most acceleration × deltaTime toward the target; at 10 with target 5,
            // acceleration 5 and a 0.02 s step it becomes 9.9, and a negative delta moves nothing.
            CurrentSpeed = Mathf.MoveTowards(CurrentSpeed, passiveTargetSpeed, acceleration * Mathf.Max(0f, deltaTime));
            CurrentSpeed = Mathf.Clamp(CurrentSpeed, minimumSpeed, maximumSpeed);
        }

        public void AddMomentum(float amount) { CurrentSpeed = Mathf.Clamp(CurrentSpeed + amount, minimumSpeed, maximumSpeed); }

        /// <summary>
        /// A negative amount is treated as zero, so it cannot add speed.
        /// </summary>
        public void LoseMomentum(float amount) { CurrentSpeed = Mathf.Clamp(CurrentSpeed - Mathf.Max(0f, amount), minimumSpeed, maximumSpeed); }
        public void SetMomentum(float value) { CurrentSpeed = Mathf.Clamp(value, minimumSpeed, maximumSpeed); }
    }
}
