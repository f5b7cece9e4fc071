using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Layer-separated 2D platformer ground contact.
    ///
    /// Layer Collision Matrix intent (configured in the production project settings):
    ///   - Ground and OneWayPlatform collide with Player and with each other.
    ///   - OneWayPlatform does NOT collide with ModelVisual.
    ///   - Ground is an unrestricted platform contact.
    ///
    /// Use the OneWayPlatform layer for collider surfaces that should only be solid from above;
    /// use the Ground layer for fully solid terrain.
    /// </summary>
    public sealed class GroundSurface2D : MonoBehaviour
    {
    }
}
