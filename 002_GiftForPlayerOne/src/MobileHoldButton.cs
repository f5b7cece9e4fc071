/*
 * Turns touch presses on a UI element into calls on a PlayerInputRouter: a jump button presses the
 * jump on pointer down and releases it on pointer up, while a move button holds its direction from
 * down to up. Without a router assigned, both handlers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Hold-to-run / press-to-jump button for touch devices.
    /// </summary>
    public sealed class MobileHoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private PlayerInputRouter input;
        [Range(-1f, 1f)]
        [SerializeField] private float direction;
        /// <summary>
        /// Chooses the whole behaviour; when set, direction is never read and both pointer events
        /// go to the jump calls.
        /// </summary>
        [SerializeField] private bool jumpButton;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (input == null)
            {
                return;
            }

            if (jumpButton)
            {
                input.PressMobileJump();
            }
            else
            {
                input.SetMobileMove(direction);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (input == null)
            {
                return;
            }

            if (jumpButton)
            {
                input.ReleaseMobileJump();
            }
            else
            {
                input.ReleaseMobileMove();
            }
        }
    }
}
