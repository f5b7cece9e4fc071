/*
 * Runs a narrative sequence as one coroutine at a time, stepping through dialogue, waits, choices
 * and scene changes while gameplay input is held off. TryRun records the player's input state,
 * disables input and starts RunRoot. ExecuteSequence walks the steps and recurses into the chosen
 * branch of a choice. A run can end by finishing, by Cancel or Finish, or by the component being
 * disabled or destroyed; each path goes through CompleteRun, which clears the shared running
 * state, hides the dialogue UI, restores the recorded input state and raises OnSequenceFinished.
 * NarrativeSceneBinding maps a string id to a scene object so that steps can reach it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne
{
    [Serializable]
    public sealed class NarrativeSceneBinding
    {
        [SerializeField]
        private string id;
        [SerializeField]
        private GameObject target;
        [SerializeField]
        private Animator animator;

        public string Id => id;
        public GameObject Target => target;

        /// <summary>
        /// An explicitly assigned Animator wins. Otherwise the target's Animator is fetched with
        /// GetComponent on every read, and with no target the result is null.
        /// </summary>
        public Animator Animator =>
            animator != null
                ? animator
                : target != null ? target.GetComponent<Animator>() : null;

        public NarrativeSceneBinding(
            string bindingId,
            GameObject targetObject,
            Animator targetAnimator = null
        )
        {
            id = bindingId;
            target = targetObject;
            animator = targetAnimator;
        }
    }

    public sealed class NarrativeSequenceRunner : MonoBehaviour
    {
        [SerializeField]
        private PlayerInputRouter playerInput;
        [SerializeField]
        private DialogueUIController dialogueUI;
        [SerializeField]
        private StageRuntimeController stageRuntime;
        [SerializeField]
        private SpeedMomentumController momentum;
        [SerializeField]
        private List<NarrativeSceneBinding> sceneBindings = new();

        /// <summary>
        /// Kept so TerminateRun can stop the coroutine; cleared in CompleteRun.
        /// </summary>
        private Coroutine runningCoroutine;
        private NarrativeSequence runningSequence;
        /// <summary>
        /// Input state captured in TryRun before disabling it, so CompleteRun puts back what was
        /// there rather than forcing input on.
        /// </summary>
        private bool inputWasEnabled;

        public bool IsRunning { get; private set; }
        public NarrativeSequence CurrentSequence => runningSequence;

        public event Action<NarrativeSequence> OnSequenceStarted;
        public event Action<NarrativeSequence> OnSequenceFinished;
        /// <summary>
        /// Raised with each non-null step's type and its index within the sequence being executed;
        /// a nested branch starts again at index 0.
        /// </summary>
        public event Action<NarrativeStepType, int> OnStepStarted;

        private void Awake() => FindDependencies();

        /// <summary>
        /// Returns false with no side effects for a null sequence, a run already in progress, or an
        /// inactive or disabled component, where a coroutine cannot start. Dependencies are looked
        /// up again because they may have appeared since Awake.
        /// </summary>
        public bool TryRun(NarrativeSequence sequence)
        {
            if (sequence == null || IsRunning || !isActiveAndEnabled)
                return false;
            FindDependencies();
            runningSequence = sequence;
            IsRunning = true;
            if (playerInput != null)
            {
                inputWasEnabled = playerInput.GameplayInputEnabled;
                playerInput.SetGameplayInputEnabled(false);
            }
            OnSequenceStarted?.Invoke(sequence);
            runningCoroutine = StartCoroutine(RunRoot(sequence));
            return true;
        }

        /// <summary>
        /// Ends the run early; a no-op when nothing is running.
        /// </summary>
        public void Cancel() => TerminateRun();

        /// <summary>
        /// Presentation-side ending: closes the current dialogue box and
        /// releases the gameplay lock.
        /// </summary>
        public void Finish() => TerminateRun();

        /// <summary>
        /// Waits one frame before the first step, then checks IsRunning so that a run cancelled in
        /// between executes no steps. The finally block handles normal completion, and
        /// CompleteRun's own IsRunning guard keeps cleanup from running twice after TerminateRun.
        /// </summary>
        private IEnumerator RunRoot(NarrativeSequence sequence)
        {
            try
            {
                yield return null;
                if (IsRunning)
                    yield return ExecuteSequence(sequence, 0);
            }
            finally
            {
                CompleteRun();
            }
        }

        private IEnumerator ExecuteSequence(NarrativeSequence sequence, int depth)
        {
            if (sequence == null)
                yield break;
            // Depth is 0 at the root and rises by one per nested choice branch, so 17 levels run
            // and the 18th is refused. This keeps a choice that leads back into its own sequence
            // from recursing forever.
            if (depth > 16)
            {
                Debug.LogError(
                    "Narrative branch depth exceeded 16. Check for a sequence cycle.",
                    this
                );
                yield break;
            }

            var steps = sequence.Steps;
            // IsRunning is checked before every step, so a cancellation stops the loop at the next
            // step boundary. Null steps are skipped but still use up their index.
            for (int index = 0; index < steps.Count && IsRunning; index++)
            {
                var step = steps[index];
                if (step == null)
                    continue;
                OnStepStarted?.Invoke(step.Type, index);
                switch (step.Type)
                {
                    case NarrativeStepType.Dialogue:
                        if (dialogueUI != null)
                            yield return dialogueUI.ShowDialogue(step.Dialogue);
                        else
                            Debug.LogWarning(
                                "Dialogue step skipped because no DialogueUIController is assigned.",
                                this
                            );
                        break;
                    case NarrativeStepType.Wait:
                        // Unscaled time keeps the wait counting while Time.timeScale is 0. A
                        // WaitSeconds of zero or less ends at once without yielding; 0.5 s at 60
                        // fps takes about 30 frames.
                        float elapsed = 0f;
                        while (IsRunning && elapsed < step.WaitSeconds)
                        {
                            elapsed += Time.unscaledDeltaTime;
                            yield return null;
                        }
                        break;
                    case NarrativeStepType.Choice:
                        if (dialogueUI == null)
                        {
                            Debug.LogWarning(
                                "Choice step skipped because no DialogueUIController is assigned.",
                                this
                            );
                            break;
                        }
                        yield return dialogueUI.ShowChoice(step.Choice);
                        // A cancellation during the choice must not fall through into a branch.
                        if (!IsRunning)
                            yield break;
                        // LastChoiceIndex 0 selects option A and any other value selects option B.
                        // A null Choice gives no branch, and the step ends.
                        var selectedBranch =
                            dialogueUI.LastChoiceIndex == 0
                                ? step.Choice?.OptionASequence
                                : step.Choice?.OptionBSequence;
                        if (selectedBranch != null)
                            yield return ExecuteSequence(selectedBranch, depth + 1);
                        break;
                    // This and the next three step types apply instantly and are skipped silently
                    // when their target or binding is missing.
                    case NarrativeStepType.SetStage:
                        if (stageRuntime != null)
                            stageRuntime.ApplyStage(step.StageProfile);
                        break;
                    case NarrativeStepType.SetMomentum:
                        if (momentum != null)
                            momentum.SetMomentum(step.Momentum);
                        break;
                    case NarrativeStepType.SetGameObjectActive:
                        var objectBinding = FindBinding(step.SceneBindingId);
                        if (objectBinding?.Target != null)
                            objectBinding.Target.SetActive(step.Active);
                        break;
                    case NarrativeStepType.AnimatorTrigger:
                        var animatorBinding = FindBinding(step.SceneBindingId);
                        if (
                            animatorBinding?.Animator != null
                            && !string.IsNullOrWhiteSpace(step.AnimatorTrigger)
                        )
                            animatorBinding.Animator.SetTrigger(step.AnimatorTrigger);
                        break;
                }
            }
        }

        /// <summary>
        /// Blank ids match nothing, and with duplicate ids the first matching binding in the list
        /// wins.
        /// </summary>
        private NarrativeSceneBinding FindBinding(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return null;
            return sceneBindings.Find(binding => binding != null && binding.Id == id);
        }

        /// <summary>
        /// Fills only the references left empty in the Inspector, using whichever instance
        /// FindAnyObjectByType returns.
        /// </summary>
        private void FindDependencies()
        {
            if (playerInput == null)
                playerInput = FindAnyObjectByType<PlayerInputRouter>();
            if (dialogueUI == null)
                dialogueUI = FindAnyObjectByType<DialogueUIController>();
            if (stageRuntime == null)
                stageRuntime = FindAnyObjectByType<StageRuntimeController>();
            if (momentum == null)
                momentum = FindAnyObjectByType<SpeedMomentumController>();
        }

        /// <summary>
        /// Stops the coroutine before cleanup so that no further step executes once the run is
        /// marked finished.
        /// </summary>
        private void TerminateRun()
        {
            if (!IsRunning)
                return;
            if (runningCoroutine != null)
                StopCoroutine(runningCoroutine);
            CompleteRun();
        }

        /// <summary>
        /// State is cleared before the dialogue is hidden and the event fires, so an
        /// OnSequenceFinished listener sees IsRunning as false and can start another sequence. The
        /// guard makes repeated calls harmless.
        /// </summary>
        private void CompleteRun()
        {
            if (!IsRunning)
                return;
            var completedSequence = runningSequence;
            runningCoroutine = null;
            runningSequence = null;
            IsRunning = false;
            if (dialogueUI != null)
                dialogueUI.CancelAndHide();
            if (playerInput != null)
                playerInput.SetGameplayInputEnabled(inputWasEnabled);
            OnSequenceFinished?.Invoke(completedSequence);
        }

        /// <summary>
        /// Disabling or destroying the component mid-run still restores input and raises
        /// OnSequenceFinished.
        /// </summary>
        private void OnDisable() => TerminateRun();

        private void OnDestroy() => TerminateRun();
    }
}
