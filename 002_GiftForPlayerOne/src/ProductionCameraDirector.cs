/*
 * Switches between a perspective camera object and a 2D follow camera object, turning one on and
 * the other off. The mode starts from startWithPerspective, flips on each press of toggleKey, and
 * can be set from code through SetPerspectiveActive.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GiftForPlayerOne
{
    public sealed class ProductionCameraDirector : MonoBehaviour
    {
        [SerializeField] private bool startWithPerspective = true;
        [SerializeField] private GameObject perspectiveCamera;
        [SerializeField] private GameObject followCamera;
        [SerializeField] private Key toggleKey = Key.C;
        [SerializeField] private Text modeLabel;

        private bool perspectiveActive;

        public bool PerspectiveActive => perspectiveActive;

        private void Awake()
        {
            perspectiveActive = startWithPerspective;
            Apply();
        }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            // Keyboard.current is null when no keyboard is present, and the toggle is then
            // skipped.
            if (keyboard != null && keyboard[toggleKey].wasPressedThisFrame) SetPerspectiveActive(!perspectiveActive);
        }

        public void SetPerspectiveActive(bool value)
        {
            perspectiveActive = value;
            Apply();
        }

        private void Apply()
        {
            // Each reference is optional; a missing one is skipped and the rest still update.
            if (perspectiveCamera != null) perspectiveCamera.SetActive(perspectiveActive);
            if (followCamera != null) followCamera.SetActive(!perspectiveActive);
            if (modeLabel != null) modeLabel.text = perspectiveActive
                ? "CAMERA: PERSPECTIVE  (press C to switch)  [Draft02 A/B]"
                : "CAMERA: FOLLOW 2D  (press C to switch)  [Draft02 A/B]";
        }
    }
}
