using UnityEngine;

namespace GiftForPlayerOne
{
    // Single-frame momentum beat, usually beside a TutorialGuide2D: the player decides the jump
    // timing, this only gives her a little extra forward speed the moment she is through.
    // OnTriggerEnter2D matches the established whole-body pattern in this project.
    [RequireComponent(typeof(Collider2D))]
    public sealed class MomentumSetTrigger2D : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float targetMomentum = 0.8f;
        [SerializeField] private bool triggerOnce = true;

        private bool triggered;

        private void Reset()
        {
            GetComponent<Collider2D>().isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // With triggerOnce off, every entry sets the momentum again.
            if (triggerOnce && triggered)
            {
                return;
            }

            SpeedMomentumController momentum = other.GetComponentInParent<SpeedMomentumController>();
            if (momentum == null)
            {
                return;
            }

            // Only marked as triggered when a controller was found, so other colliders do not use
            // up the single shot.
            triggered = true;
            momentum.SetMomentum(targetMomentum);
        }
    }
}
