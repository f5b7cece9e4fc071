using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Marks a string field that holds a performance NAME (the zone/trigger
    /// <c>performance</c>), so the Inspector can offer the known performances
    /// instead of free text.
    /// </summary>
    public sealed class RabbitPerformanceNameAttribute : PropertyAttribute
    {
    }
}
