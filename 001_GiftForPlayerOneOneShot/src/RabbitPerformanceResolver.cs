using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Where the stage has decided the rabbit's performance, as a function — no
    /// scene access, no state.
    ///
    /// Zones answer first; inside zones the higher priority wins, then the smallest;
    /// triggers order by x-position, which is why per-rail cueing needs no per-rail
    /// knowledge anywhere. With nothing at the rabbit's x it's Normal.
    /// </summary>
    public static class RabbitPerformanceResolver
    {
        /// <summary>
        /// Also the performance Validate requires, so the unauthored answer always has a row.
        /// </summary>
        public const string Baseline = "Normal";
        public const string RootName = "ONESHOT_Performance";

        public static string Resolve(Vector2 position)
        {
            return Resolve(position, RabbitPerformanceTrigger2D.Active, RabbitPerformanceZone2D.Active, out _);
        }

        public static string Resolve(Vector2 position,
            IReadOnlyList<RabbitPerformanceTrigger2D> triggers, IReadOnlyList<RabbitPerformanceZone2D> zones,
            out Object source)
        {
            // Zones fully override triggers: a trigger further along the course is ignored while
            // the rabbit is inside any zone.
            var zone = ZoneAt(position, zones);
            if (zone != null)
            {
                source = zone;
                return Name(zone.Performance);
            }
            var trigger = TriggerAt(position.x, triggers);
            source = trigger;
            return trigger != null ? Name(trigger.Performance) : Baseline;
        }

        /// <summary>Higher priority wins; equal priorities, the smaller area. Null outside every zone.</summary>
        public static RabbitPerformanceZone2D ZoneAt(Vector2 position, IReadOnlyList<RabbitPerformanceZone2D> zones)
        {
            RabbitPerformanceZone2D best = null;
            // bestArea is only read once best is set, so its starting 0 never decides anything.
            var bestArea = 0f;
            if (zones == null) return null;
            for (var i = 0; i < zones.Count; i++)
            {
                var zone = zones[i];
                if (zone == null || !zone.isActiveAndEnabled || !zone.Contains(position)) continue;
                var area = zone.Size.x * zone.Size.y;
                // Ties on both priority and area keep the first one in the list, which is the
                // order zones were enabled.
                if (best == null || zone.Priority > best.Priority || (zone.Priority == best.Priority && area < bestArea))
                {
                    best = zone;
                    bestArea = area;
                }
            }
            return best;
        }

        /// <summary>The last trigger at or left of the rabbit.</summary>
        public static RabbitPerformanceTrigger2D TriggerAt(float x, IReadOnlyList<RabbitPerformanceTrigger2D> triggers)
        {
            RabbitPerformanceTrigger2D best = null;
            if (triggers == null) return null;
            for (var i = 0; i < triggers.Count; i++)
            {
                var trigger = triggers[i];
                if (trigger == null || !trigger.isActiveAndEnabled) continue;
                var tx = trigger.X;
                // A trigger exactly at the rabbit's x counts, so the cue starts on the marker
                // line.
                if (tx > x) continue;
                // Tie at the same x: the rabbit has been past the later one longest
                // (down the list, or its transform sitting later under the same parent).
                if (best == null || tx > best.X || (Mathf.Approximately(tx, best.X) && IsLater(trigger.transform, best.transform)))
                    best = trigger;
            }
            return best;
        }

        /// <summary>The first trigger strictly right of x, for look-ahead warnings.</summary>
        public static RabbitPerformanceTrigger2D NextAfter(float x, IReadOnlyList<RabbitPerformanceTrigger2D> triggers)
        {
            RabbitPerformanceTrigger2D best = null;
            // Unlike TriggerAt there is no null check on the list, so callers must pass a list.
            for (var i = 0; i < triggers.Count; i++)
            {
                var trigger = triggers[i];
                if (trigger == null || !trigger.isActiveAndEnabled) continue;
                var tx = trigger.X;
                if (tx <= x) continue;
                if (best == null || tx < best.X) best = trigger;
            }
            return best;
        }

        /// <summary>
        /// Whether this scene carries performance content at all: the root object, or
        /// any trigger or zone, active or not.
        /// </summary>
        public static bool SceneIsAuthored()
        {
            // Looks up inactive objects as well, so a scene with everything disabled still counts
            // as authored.
            return System.Array.Exists(Object.FindObjectsByType<Transform>(FindObjectsInactive.Include), t => t.name == RootName)
                || Object.FindAnyObjectByType<RabbitPerformanceTrigger2D>(FindObjectsInactive.Include) != null
                || Object.FindAnyObjectByType<RabbitPerformanceZone2D>(FindObjectsInactive.Include) != null;
        }

        static string Name(string performance)
        {
            // An empty field on a marker reads as Normal rather than an unknown name.
            return string.IsNullOrEmpty(performance) ? Baseline : performance;
        }

        static bool IsLater(Transform a, Transform b)
        {
            // Transforms under different parents are never later, so the earlier match in the list
            // stands.
            return a.parent == b.parent && a.GetSiblingIndex() > b.GetSiblingIndex();
        }
    }
}
