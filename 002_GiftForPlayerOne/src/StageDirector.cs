/*
 * Keeps one StageRecord per stage, with entered and completed flags, and tracks the current stage.
 * Enter and Complete first make sure the list is filled; Enter also raises StageEntered with the
 * id and a message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne
{
    [Serializable]
    public sealed class StageRecord
    {
        public StageId id;
        public bool entered;
        public bool completed;
    }

    public sealed class StageDirector : MonoBehaviour
    {
        [SerializeField] private StageId currentStage;
        [SerializeField] private List<StageRecord> stages = new List<StageRecord>();

        public event Action<StageId, string> StageEntered;
        public StageId CurrentStage => currentStage;
        public IReadOnlyList<StageRecord> Stages => stages;

        private void Awake() { EnsureStages(); }

        private void EnsureStages()
        {
            // Fills only an empty list, so a serialized list that lacks some ids stays as it is,
            // and Find returns null for those ids.
            if (stages.Count > 0) return;
            foreach (StageId id in Enum.GetValues(typeof(StageId))) stages.Add(new StageRecord { id = id });
        }

        public void Enter(StageId id, string message)
        {
            EnsureStages();
            // The current stage and the event change even when no record exists for the id.
            currentStage = id;
            StageRecord stage = Find(id);
            if (stage != null) stage.entered = true;
            StageEntered?.Invoke(id, message);
        }

        public void Complete(StageId id)
        {
            EnsureStages();
            StageRecord stage = Find(id);
            if (stage != null) stage.completed = true;
        }

        private StageRecord Find(StageId id) => stages.Find(item => item.id == id);
    }
}
