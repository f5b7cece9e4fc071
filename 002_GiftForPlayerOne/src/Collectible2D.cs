/*
 * Trigger pickup that, on its first overlap with a collider whose parent chain has a
 * SpeedMomentumController, adds momentumGain to it and then destroys or deactivates itself.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class Collectible2D : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float momentumGain = 1.25f;
        [SerializeField] private bool destroyOnCollect = true;

        private bool collected;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (collected)
            {
                return;
            }

            SpeedMomentumController controller = other.GetComponentInParent<SpeedMomentumController>();
            if (controller == null)
            {
                return;
            }

            // Set before removal because Destroy takes effect at the end of the frame, so further
            // overlaps in the same frame return early.
            collected = true;
            controller.AddMomentum(momentumGain);
            if (destroyOnCollect)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
