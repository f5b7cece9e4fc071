/*
 * A trigger that knocks down the player whose collider enters or stays inside it, pushing left
 * with extra momentum loss, and stops after the first success.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class TripTrigger2D : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float extraMomentumLoss = 1f;

        private bool tripped;
        public bool Tripped => tripped;

        /// <summary>
        /// Reset runs in the editor when the component is added, and makes the collider a trigger.
        /// </summary>
        private void Reset() { GetComponent<Collider2D>().isTrigger = true; }
        private void OnTriggerEnter2D(Collider2D other) { TryTrip(other); }
        /// <summary>
        /// Stay retries on each physics step, so a refused knockdown can still happen while the
        /// player remains inside.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other) { TryTrip(other); }

        private void TryTrip(Collider2D other)
        {
            if (tripped) return;
            PlayerKnockdownController knockdown = other.GetComponentInParent<PlayerKnockdownController>();
            if (knockdown == null) return;
            tripped = knockdown.TryKnockdown(Vector2.left, extraMomentumLoss);
        }
    }
}
