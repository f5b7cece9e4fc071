using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Placement marker for zones, panels and events in the Scene view.
    /// Inert at runtime.
    /// </summary>
    public sealed class AuthoringAnchor : MonoBehaviour
    {
        [TextArea]
        [SerializeField] private string note;
        /// <summary>
        /// Marker data only; nothing in this class reads these fields.
        /// </summary>
        [SerializeField] private Color color = new Color(1f, 0.6f, 0.2f, 1f);
    }
}
