/*
 * Applies StageProfile assets at runtime. It records the profile and its stage, forwards the stage
 * to a StageDirector, may set the player's momentum, and then raises OnStageChanged. On Awake it
 * looks up any missing reference in the scene.
 */
using System;
using UnityEngine;

namespace GiftForPlayerOne
{
    public sealed class StageRuntimeController : MonoBehaviour
    {
        [SerializeField] private StageProfile initialProfile;
        [SerializeField] private bool applyInitialProfileOnAwake;
        [SerializeField] private StageDirector legacyStageDirector;
        [SerializeField] private SpeedMomentumController momentum;

        public StageId CurrentStage { get; private set; }
        public StageProfile CurrentProfile { get; private set; }
        public event Action<StageProfile> OnStageChanged;

        private void Awake()
        {
            if (legacyStageDirector == null) legacyStageDirector = FindAnyObjectByType<StageDirector>();
            if (momentum == null) momentum = FindAnyObjectByType<SpeedMomentumController>();
            // Starts from the director's current stage, so CurrentStage holds a value even when no
            // profile is applied on Awake.
            if (legacyStageDirector != null) CurrentStage = legacyStageDirector.CurrentStage;
            if (applyInitialProfileOnAwake && initialProfile != null) ApplyStage(initialProfile);
        }

        public bool ApplyStage(StageProfile profile)
        {
            if (profile == null) return false;
            CurrentProfile = profile;
            CurrentStage = profile.Stage;
            // StageDirector.Enter fills its own records, so this works even if the director's
            // Awake has not run yet.
            if (legacyStageDirector != null) legacyStageDirector.Enter(profile.Stage, profile.DisplayName);
            if (profile.ApplyMomentumOnEnter && momentum != null) momentum.SetMomentum(profile.TargetMomentum);
            // Raised last, so listeners see the new profile, stage and momentum.
            OnStageChanged?.Invoke(profile);
            return true;
        }
    }
}
