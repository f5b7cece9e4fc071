using System;
using UnityEngine;

namespace GiftForPlayerOne
{
    public enum NarrativeStepType
    {
        Dialogue,
        Wait,
        Choice,
        SetStage,
        SetMomentum,
        SetGameObjectActive,

        /// <summary>
        /// Fires an Animator trigger parameter on the object bound to sceneBindingId — the scene
        /// stage bridge for beats that are authored directly in the level: the level's own Animator
        /// (state machine, transitions, authored poses) performs them.
        /// </summary>
        AnimatorTrigger
    }

    [Serializable]
    public sealed class DialogueLine
    {
        [SerializeField] private string speakerName;
        [SerializeField, TextArea(2, 6)] private string text;

        public string SpeakerName => speakerName;
        public string Text => text;

        public DialogueLine()
        {
        }

        public DialogueLine(string speaker, string body)
        {
            speakerName = speaker;
            text = body;
        }
    }

    [Serializable]
    public sealed class NarrativeChoice
    {
        [SerializeField, TextArea] private string prompt;
        [SerializeField] private string optionAText = "Option A";
        [SerializeField] private NarrativeSequence optionASequence;
        [SerializeField] private string optionBText = "Option B";
        [SerializeField] private NarrativeSequence optionBSequence;

        public string Prompt => prompt;
        public string OptionAText => optionAText;
        public NarrativeSequence OptionASequence => optionASequence;
        public string OptionBText => optionBText;
        public NarrativeSequence OptionBSequence => optionBSequence;

        public NarrativeChoice()
        {
        }

        public NarrativeChoice(string question, string aText, NarrativeSequence aSequence, string bText, NarrativeSequence bSequence)
        {
            prompt = question;
            optionAText = aText;
            optionASequence = aSequence;
            optionBText = bText;
            optionBSequence = bSequence;
        }
    }

    /// <summary>
    /// One typed step of a narrative sequence.
    /// SetMomentum is the authored-momentum step: it replaces the old invisible ActorPath and stage
    /// momentum floor — the conductor drives the controller's SetMomentum each fixed frame while
    /// the sequence runs, so a cutscene can build genuine forward momentum before a jump is due,
    /// with no actor taking control (the player's input stays hers).
    /// SetGameObjectActive and AnimatorTrigger are the scene bridge: content the level legitimately
    /// contains (nests, memory fragments, parked arches) is shown, hidden, or animated here and left
    /// untouched outside Start, End, or an exact skip.
    /// </summary>
    [Serializable]
    public sealed class NarrativeStep
    {
        [SerializeField] private NarrativeStepType type;
        [SerializeField] private DialogueLine dialogue = new DialogueLine();
        /// <summary>
        /// Only the field matching Type is used; the other fields keep their defaults.
        /// </summary>
        [SerializeField, Min(0f)] private float waitSeconds;
        [SerializeField] private NarrativeChoice choice = new NarrativeChoice();
        [SerializeField] private StageProfile stageProfile;
        /// <summary>
        /// The Min attribute only clamps values entered in the inspector; CreateSetMomentum clamps
        /// at 0 in code.
        /// </summary>
        [SerializeField, Min(0f)] private float momentum;
        [SerializeField] private string sceneBindingId;
        /// <summary>
        /// Defaults to true, so a new SetGameObjectActive step shows its target unless it is
        /// unticked.
        /// </summary>
        [SerializeField] private bool active = true;
        [SerializeField] private string animatorTrigger;

        public NarrativeStepType Type => type;
        public DialogueLine Dialogue => dialogue;
        public float WaitSeconds => waitSeconds;
        public NarrativeChoice Choice => choice;
        public StageProfile StageProfile => stageProfile;
        public float Momentum => momentum;
        public string SceneBindingId => sceneBindingId;
        public bool Active => active;
        public string AnimatorTrigger => animatorTrigger;

        /// <summary>
        /// Each factory sets only the fields for its step type.
        /// </summary>
        public static NarrativeStep CreateDialogue(string speaker, string text)
        {
            return new NarrativeStep { type = NarrativeStepType.Dialogue, dialogue = new DialogueLine(speaker, text) };
        }

        public static NarrativeStep CreateWait(float seconds)
        {
            // Negative seconds are stored as 0, which makes a wait with no length.
            return new NarrativeStep { type = NarrativeStepType.Wait, waitSeconds = Mathf.Max(0f, seconds) };
        }

        public static NarrativeStep CreateChoice(NarrativeChoice value)
        {
            return new NarrativeStep { type = NarrativeStepType.Choice, choice = value };
        }

        public static NarrativeStep CreateSetStage(StageProfile profile)
        {
            return new NarrativeStep { type = NarrativeStepType.SetStage, stageProfile = profile };
        }

        public static NarrativeStep CreateSetMomentum(float value)
        {
            return new NarrativeStep { type = NarrativeStepType.SetMomentum, momentum = Mathf.Max(0f, value) };
        }

        /// <summary>
        /// sceneBindingId is just a name; whatever runs the step resolves it to a scene object.
        /// </summary>
        public static NarrativeStep CreateSetActive(string bindingId, bool value)
        {
            return new NarrativeStep { type = NarrativeStepType.SetGameObjectActive, sceneBindingId = bindingId, active = value };
        }

        public static NarrativeStep CreateAnimatorTrigger(string bindingId, string triggerName)
        {
            return new NarrativeStep { type = NarrativeStepType.AnimatorTrigger, sceneBindingId = bindingId, animatorTrigger = triggerName };
        }
    }
}
