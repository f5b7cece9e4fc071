/*
 * Keeps a static registry of enabled performance markers that RabbitPerformanceResolver.Resolve
 * reads by default. Because the component also runs in edit mode, the list fills in the editor as
 * well as in play. The resolver picks the last enabled marker whose world x is at or left of the
 * rabbit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// A marker where the rabbit's performance changes: from here, until the next
    /// one, she's that performance. An ONESHOT_Performance child.
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("Gift For Player One/Rabbit Performance Trigger 2D")]
    public sealed class RabbitPerformanceTrigger2D : MonoBehaviour
    {
        static readonly List<RabbitPerformanceTrigger2D> active = new List<RabbitPerformanceTrigger2D>();

        public static IReadOnlyList<RabbitPerformanceTrigger2D> Active => active;

        [Tooltip("From this line on: Happy / Tired / Normal ... (a performance in the rabbit's animation profile).")]
        [RabbitPerformanceName]
        [SerializeField] string performance = RabbitPerformanceResolver.Baseline;

        [Tooltip("For the director: why she changes here. Not used by the game.")]
        [SerializeField, TextArea(1, 3)] string note;

        public string Performance
        {
            get => performance;
            set => performance = value;
        }

        public string Note => note;
        public float X => transform.position.x;

        void OnEnable()
        {
            // The Contains check stops a repeated OnEnable from listing the same marker twice,
            // which a single Remove in OnDisable would then leave behind.
            if (!active.Contains(this)) active.Add(this);
        }

        void OnDisable()
        {
            active.Remove(this);
        }
    }
}
