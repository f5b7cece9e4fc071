/*
 * Asset holding an identifier and an ordered list of narrative steps, handed out through a
 * read-only list interface.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne
{
    [CreateAssetMenu(menuName = "A Gift for Player One/Narrative Sequence", fileName = "NarrativeSequence")]
    public sealed class NarrativeSequence : ScriptableObject
    {
        [SerializeField] private string identifier;
        [SerializeField] private List<NarrativeStep> steps = new List<NarrativeStep>();

        /// <summary>Stable identifier referenced by scene triggers and persistence data.</summary>
        public string Identifier => identifier;
        public IReadOnlyList<NarrativeStep> Steps => steps;
    }
}
