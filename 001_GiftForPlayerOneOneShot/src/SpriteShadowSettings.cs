/*
 * Copies the two serialized shadow choices onto the sibling SpriteRenderer on Awake and again from
 * OnValidate whenever they change in the inspector, so both paths share one Apply step.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>Explicit shadow policy for one 2D sprite renderer.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class SpriteShadowSettings : MonoBehaviour
    {
        [SerializeField]
        private ShadowCastingMode castShadows = ShadowCastingMode.On;

        [SerializeField]
        private bool receiveShadows = true;

        private void Awake()
        {
            Apply();
        }

        private void OnValidate()
        {
            Apply();
        }

        private void Apply()
        {
            // With no SpriteRenderer found, Apply returns without touching either setting.
            if (!TryGetComponent(out SpriteRenderer renderer)) return;
            renderer.shadowCastingMode = castShadows;
            renderer.receiveShadows = receiveShadows;
        }
    }
}
