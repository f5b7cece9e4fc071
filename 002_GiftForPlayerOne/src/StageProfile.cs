/*
 * A stage asset made from the editor menu that names a stage and a display name and holds the
 * momentum to set when the stage is entered.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    [CreateAssetMenu(menuName = "A Gift for Player One/Stage Profile", fileName = "StageProfile")]
    public sealed class StageProfile : ScriptableObject
    {
        [SerializeField] private string identifier;
        [SerializeField] private StageId stage = StageId.Kindergarten;
        [SerializeField] private string displayName;
        [Header("Momentum")]
        [SerializeField] private bool applyMomentumOnEnter = true;
        /// <summary>
        /// Passed to SetMomentum, so the player's minimum and maximum speed still clamp it.
        /// </summary>
        [SerializeField, Min(0f)] private float targetMomentum = 4f;

        public string Identifier => identifier;
        public StageId Stage => stage;
        public string DisplayName => displayName;
        public bool ApplyMomentumOnEnter => applyMomentumOnEnter;
        public float TargetMomentum => targetMomentum;
    }
}
