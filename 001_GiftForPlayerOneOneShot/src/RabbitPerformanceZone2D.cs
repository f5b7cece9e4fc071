/*
 * Keeps a static registry of enabled rectangular areas, centred on the object's position, that
 * RabbitPerformanceResolver checks before any trigger. Size is kept non-negative by the setter
 * and, for Inspector edits, by OnValidate. Priority settles overlaps, and among equal priorities
 * the resolver takes the smaller area.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// An area where the rabbit's performance changes while she's inside: one is
    /// one stretch of act (the Chickenshop, the tower, a cliff). An
    /// ONESHOT_Performance child.
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("Gift For Player One/Rabbit Performance Zone 2D")]
    public sealed class RabbitPerformanceZone2D : MonoBehaviour
    {
        static readonly List<RabbitPerformanceZone2D> active = new List<RabbitPerformanceZone2D>();

        public static IReadOnlyList<RabbitPerformanceZone2D> Active => active;

        [Tooltip("While inside: Happy / Tired / LookDown ... (a performance in the rabbit's animation profile).")]
        [RabbitPerformanceName]
        [SerializeField] string performance = RabbitPerformanceResolver.Baseline;

        [SerializeField] Vector2 size = new Vector2(10, 6);

        [Tooltip("Overlapping zones: the higher number wins.")]
        [SerializeField] int priority;

        [Tooltip("For the director: why she changes here. Not used by the game.")]
        [SerializeField, TextArea(1, 3)] string note;

        public string Performance
        {
            get => performance;
            set => performance = value;
        }

        public Vector2 Size
        {
            get => size;
            set => size = new Vector2(Mathf.Max(0, value.x), Mathf.Max(0, value.y));
        }

        public int Priority
        {
            get => priority;
            set => priority = value;
        }

        public string Note => note;
        /// <summary>
        /// The rect is centred on the transform: a size of (10, 6) at (0, 0) spans x from -5 to 5
        /// and y from -3 to 3.
        /// </summary>
        public Rect WorldRect => new Rect((Vector2)transform.position - size * 0.5f, size);

        public bool Contains(Vector2 p)
        {
            var r = WorldRect;
            // Bounds are inclusive on every side, so a point exactly on an edge counts as inside,
            // and a zero-size zone contains only its centre point.
            return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
        }

        void OnEnable()
        {
            if (!active.Contains(this)) active.Add(this);
        }

        void OnDisable()
        {
            active.Remove(this);
        }

        void OnValidate()
        {
            // Inspector edits bypass the Size setter, so negative values are clamped here in the
            // same way.
            size = new Vector2(Mathf.Max(0, size.x), Mathf.Max(0, size.y));
        }
    }
}
