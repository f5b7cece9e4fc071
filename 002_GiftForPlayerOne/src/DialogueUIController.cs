/*
 * Shows one dialogue card or one two-option choice at a time and lets a caller's coroutine wait on
 * it. ShowDialogue and ShowChoice fill the texts, raise a waiting flag and yield each frame until
 * Continue, the Enter or Space key, or an option button clears the flag; they then hide their
 * panel. Each show records the current frame, and every input path ignores that frame, so the
 * press that opened the card cannot close it. LastChoiceIndex hands the picked option (0 or 1, -1
 * while unpicked) back to the caller. CancelAndHide, also run on disable, clears both flags so a
 * waiting coroutine stops waiting.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Minimal dialogue/choice <i>display</i>: show and hide with a waiting
    /// flag. Dialogue advances through the continue button or the Enter and
    /// Space keys; choices through the option buttons.
    /// </summary>
    public sealed class DialogueUIController : MonoBehaviour
    {
        [Header("Dialogue")]
        [SerializeField] private GameObject dialogueRoot;
        [SerializeField] private Text speakerText;
        [SerializeField] private Text bodyText;
        [SerializeField] private Button continueButton;

        [Header("Choice")]
        [SerializeField] private GameObject choiceRoot;
        [SerializeField] private Text choicePromptText;
        [SerializeField] private Button optionAButton;
        [SerializeField] private Text optionAText;
        [SerializeField] private Button optionBButton;
        [SerializeField] private Text optionBText;

        public bool IsWaitingForDialogue { get; private set; }
        public bool IsWaitingForChoice { get; private set; }
        /// <summary>
        /// -1 means no option has been picked; ShowChoice resets it before waiting and
        /// CancelAndHide clears it.
        /// </summary>
        public int LastChoiceIndex { get; private set; } = -1;

        private int inputGateFrame;

        private void Awake()
        {
            if (continueButton != null) continueButton.onClick.AddListener(Continue);
            if (optionAButton != null) optionAButton.onClick.AddListener(SelectOptionA);
            if (optionBButton != null) optionBButton.onClick.AddListener(SelectOptionB);
            HideAll();
        }

        // The same physical key can be the one that triggered the interaction,
        // so ignore input until a frame after the content actually shows --
        // otherwise the card vanishes the instant it appears.
        private void Update()
        {
            if (!IsWaitingForDialogue || Time.frameCount <= inputGateFrame)
            {
                return;
            }

            // Reads the Input System keyboard directly; with no keyboard present, only the
            // continue button can advance.
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard != null && (keyboard.enterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame))
            {
                Continue();
            }
        }

        public IEnumerator ShowDialogue(DialogueLine line)
        {
            HideChoice();
            if (dialogueRoot != null) dialogueRoot.SetActive(true);
            if (speakerText != null)
            {
                speakerText.text = line?.SpeakerName ?? string.Empty;
                // Hides the speaker label when the name is null, empty or whitespace, so unnamed
                // lines show only the body.
                speakerText.gameObject.SetActive(!string.IsNullOrWhiteSpace(speakerText.text));
            }
            if (bodyText != null) bodyText.text = line?.Text ?? string.Empty;

            IsWaitingForDialogue = true;
            inputGateFrame = Time.frameCount;
            while (IsWaitingForDialogue) yield return null;
            HideDialogue();
        }

        public IEnumerator ShowChoice(NarrativeChoice choice)
        {
            HideDialogue();
            if (choiceRoot != null) choiceRoot.SetActive(true);
            if (choicePromptText != null) choicePromptText.text = choice?.Prompt ?? string.Empty;
            if (optionAText != null) optionAText.text = choice?.OptionAText ?? string.Empty;
            if (optionBText != null) optionBText.text = choice?.OptionBText ?? string.Empty;

            LastChoiceIndex = -1;
            IsWaitingForChoice = true;
            inputGateFrame = Time.frameCount;
            while (IsWaitingForChoice) yield return null;
            HideChoice();
        }

        public void Continue()
        {
            // Button clicks pass through the same frame gate as the keys, so a click on the frame
            // the card appears is dropped.
            if (!IsWaitingForDialogue || Time.frameCount <= inputGateFrame)
            {
                return;
            }
            IsWaitingForDialogue = false;
        }

        public void SelectOptionA() => SelectOption(0);
        public void SelectOptionB() => SelectOption(1);

        private void SelectOption(int index)
        {
            if (!IsWaitingForChoice || Time.frameCount <= inputGateFrame || LastChoiceIndex >= 0)
            {
                return;
            }
            LastChoiceIndex = index;
            IsWaitingForChoice = false;
        }

        // Safety: never leave a coroutine hanging on a hidden UI.
        public void CancelAndHide()
        {
            IsWaitingForDialogue = false;
            IsWaitingForChoice = false;
            LastChoiceIndex = -1;
            HideAll();
        }

        private void HideDialogue() { if (dialogueRoot != null) dialogueRoot.SetActive(false); }
        private void HideChoice() { if (choiceRoot != null) choiceRoot.SetActive(false); }
        private void HideAll() { HideDialogue(); HideChoice(); }

        private void OnDisable()
        {
            CancelAndHide();
        }

        private void OnDestroy()
        {
            // Unhooks the listeners added in Awake, because the buttons may outlive this
            // component.
            if (continueButton != null) continueButton.onClick.RemoveListener(Continue);
            if (optionAButton != null) optionAButton.onClick.RemoveListener(SelectOptionA);
            if (optionBButton != null) optionBButton.onClick.RemoveListener(SelectOptionB);
        }
    }
}
