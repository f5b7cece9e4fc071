/*
 * Merges keyboard and on-screen controls into one movement axis and one jump state for
 * IPlayerInputSource consumers. Update polls the keyboard each frame and queues jump press and
 * release edges, while UI code calls the mobile methods directly. Consumers read Move and JumpHeld
 * and call the Consume methods, which return each queued edge once and then clear it. Disabling
 * gameplay input wipes all state and ignores new mobile input until it is re-enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace GiftForPlayerOne
{
    public sealed class PlayerInputRouter : MonoBehaviour, IPlayerInputSource
    {
        [Header("Keyboard")]
        [SerializeField] private bool readKeyboard = true;
        [SerializeField] private Key leftKey = Key.A;
        [SerializeField] private Key rightKey = Key.D;
        [SerializeField] private Key jumpKey = Key.Space;

        /// <summary>
        /// Set by UI callbacks. Queued flags stay set until consumed, so an edge caught in Update
        /// is not lost if the consumer reads it in a later frame.
        /// </summary>
        private float mobileMove;
        private bool mobileJumpQueued;
        private bool mobileJumpHeld;
        private bool mobileJumpReleasedQueued;
        private bool keyboardJumpQueued;
        private bool keyboardJumpReleasedQueued;

        public float Move { get; private set; }
        public bool JumpHeld { get; private set; }
        public bool GameplayInputEnabled { get; private set; } = true;

        private void Update()
        {
            if (!GameplayInputEnabled)
            {
                ClearGameplayInput();
                return;
            }

            // Holding both direction keys cancels out to 0.
            var keyboardMove = 0f;
            var keyboard = Keyboard.current;
            if (readKeyboard && keyboard != null)
            {
                if (keyboard[leftKey].isPressed)
                {
                    keyboardMove -= 1f;
                }
                if (keyboard[rightKey].isPressed)
                {
                    keyboardMove += 1f;
                }
                if (keyboard[jumpKey].wasPressedThisFrame)
                {
                    keyboardJumpQueued = true;
                }
                if (keyboard[jumpKey].wasReleasedThisFrame)
                {
                    keyboardJumpReleasedQueued = true;
                }
            }

            // Mobile wins when it is non-negligible: mobile 0.5 with keyboard -1 gives 0.5, while
            // mobile 0.005 falls back to the keyboard.
            Move = Mathf.Abs(mobileMove) > 0.01f ? mobileMove : keyboardMove;
            JumpHeld = mobileJumpHeld || (readKeyboard && keyboard != null && keyboard[jumpKey].isPressed);
        }

        public bool ConsumeJumpPressed()
        {
            if (!GameplayInputEnabled)
            {
                return false;
            }

            // Both sources are combined and both are cleared, so a simultaneous keyboard and
            // mobile press counts as one jump.
            var pressed = mobileJumpQueued || keyboardJumpQueued;
            mobileJumpQueued = false;
            keyboardJumpQueued = false;
            return pressed;
        }

        /// <summary>
        /// Returns false while disabled; the queues were already cleared when input was disabled.
        /// </summary>
        public bool ConsumeJumpReleased()
        {
            if (!GameplayInputEnabled)
            {
                return false;
            }

            var released = mobileJumpReleasedQueued || keyboardJumpReleasedQueued;
            mobileJumpReleasedQueued = false;
            keyboardJumpReleasedQueued = false;
            return released;
        }

        public void SetMobileMove(float value)
        {
            if (GameplayInputEnabled)
            {
                mobileMove = Mathf.Clamp(value, -1f, 1f);
            }
        }

        public void PressMobileJump()
        {
            if (!GameplayInputEnabled)
            {
                return;
            }

            // A press is queued only on the transition to held, so repeated calls while held queue
            // no extra jumps.
            if (!mobileJumpHeld)
            {
                mobileJumpQueued = true;
            }

            mobileJumpHeld = true;
            // JumpHeld is set immediately instead of waiting for the next Update.
            JumpHeld = true;
        }

        /// <summary>
        /// This is not gated by GameplayInputEnabled, so a release still clears held state; a
        /// release edge is queued only if the button was held.
        /// </summary>
        public void ReleaseMobileJump()
        {
            if (mobileJumpHeld)
            {
                mobileJumpReleasedQueued = true;
            }

            mobileJumpHeld = false;
            var keyboard = Keyboard.current;
            // The keyboard jump key may still be down, so JumpHeld falls back to it.
            JumpHeld = readKeyboard && keyboard != null && keyboard[jumpKey].isPressed;
        }

        public void ReleaseMobileMove()
        {
            mobileMove = 0f;
        }

        /// <summary>
        /// Re-enabling restores nothing; input resumes from the next Update poll.
        /// </summary>
        public void SetGameplayInputEnabled(bool enabled)
        {
            GameplayInputEnabled = enabled;
            if (!enabled)
            {
                ClearGameplayInput();
            }
        }

        private void ClearGameplayInput()
        {
            Move = 0f;
            JumpHeld = false;
            mobileMove = 0f;
            mobileJumpHeld = false;
            mobileJumpQueued = false;
            mobileJumpReleasedQueued = false;
            keyboardJumpQueued = false;
            keyboardJumpReleasedQueued = false;
        }
    }
}
