/*
 * Two collider triggers that react only to objects with a PlayerMotor2D in their parents.
 * NarrativeSequenceTrigger2D hands its sequence to a NarrativeSequenceRunner, optionally only
 * during one stage, and counts as triggered only when the runner accepts the run.
 * NarrativeStageTrigger2D tells a StageDirector to enter a stage with a message and can start a
 * GraduationSequence.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GiftForPlayerOne
{
    [RequireComponent(typeof(Collider2D))]
    public sealed class NarrativeSequenceTrigger2D : MonoBehaviour
    {
        [SerializeField]
        private NarrativeSequenceRunner runner;
        [SerializeField]
        private NarrativeSequence sequence;
        [SerializeField]
        private bool triggerOnce = true;
        [SerializeField]
        private bool disableAfterTrigger;
        [SerializeField]
        private bool requireStage;
        [SerializeField]
        private StageId requiredStage;
        [SerializeField]
        private StageRuntimeController stageRuntime;

        [Tooltip(
            "Invoked once the sequence has started: explicit hand-off to a presenter (e.g. GraduationSequence.PlayEnding)."
        )]
        [SerializeField]
        private UnityEvent onTriggered = new();

        public bool HasTriggered { get; private set; }

        /// <summary>
        /// Runs when the component is added or reset in the Editor, and marks the required collider
        /// as a trigger.
        /// </summary>
        private void Reset() => GetComponent<Collider2D>().isTrigger = true;

        private void OnTriggerEnter2D(Collider2D other) => TryTrigger(other);

        public bool TryTrigger(Collider2D other)
        {
            if (
                other == null
                || other.GetComponentInParent<PlayerMotor2D>() == null
                || (triggerOnce && HasTriggered)
            )
                return false;
            if (runner == null)
                runner = FindAnyObjectByType<NarrativeSequenceRunner>();
            if (requireStage)
            {
                if (stageRuntime == null)
                    stageRuntime = FindAnyObjectByType<StageRuntimeController>();
                // A missing StageRuntimeController counts as the wrong stage, so a stage-gated
                // trigger cannot fire without one.
                if (stageRuntime == null || stageRuntime.CurrentStage != requiredStage)
                    return false;
            }
            // HasTriggered is set only after the runner accepts. A refusal leaves a once-only
            // trigger able to fire on a later entry, for example when the runner is busy, disabled
            // or given a null sequence.
            if (runner == null || !runner.TryRun(sequence))
                return false;
            HasTriggered = true;
            if (disableAfterTrigger)
                enabled = false;
            onTriggered?.Invoke();
            return true;
        }
    }

    [RequireComponent(typeof(Collider2D))]
    public sealed class NarrativeStageTrigger2D : MonoBehaviour
    {
        [SerializeField]
        private StageId stage;
        [SerializeField]
        private bool triggerOnce = true;
        [SerializeField]
        [TextArea]
        private string message;

        [SerializeField]
        private GraduationSequence graduationSequence;

        private bool triggered;

        private void Reset() => GetComponent<Collider2D>().isTrigger = true;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (triggerOnce && triggered)
                return;
            if (other.GetComponentInParent<PlayerMotor2D>() == null)
                return;
            // Set before the director lookup, so a once-only trigger is used up even when no
            // StageDirector exists.
            triggered = true;
            var director = FindAnyObjectByType<StageDirector>();
            if (director != null)
                director.Enter(stage, message);
            if (graduationSequence != null)
                graduationSequence.Play();
        }
    }
}
