using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.InputSystem;

namespace GiftForPlayerOne.OneShot
{
    /// The pixel-art render path, toggleable: a low fixed internal resolution
    /// (default ~270 lines) that the camera's point upscale blows up into pixel art.
    /// P toggles it at runtime to compare sharp vs pixel.
    /// It also makes sure every camera runs post-processing.
    public sealed class PixelLook : MonoBehaviour
    {
        [SerializeField] private int targetLines = 270;
        [Tooltip("How far from the camera real shadows are drawn. The runner camera stands " +
                 "22 units in front of the lane, so the pipeline's default (50) leaves only a " +
                 "thin strip of the visible world inside the shadow range.")]
        [SerializeField] private float shadowDistance = 90f;
        private UniversalRenderPipelineAsset asset;
        private bool on = true;
        private float savedScale;
        private float savedShadowDistance;
        private int savedMsaa;

        private void OnEnable()
        {
            // Without a URP asset the component does nothing, and OnDisable restores nothing.
            asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            if (asset == null) return;
            savedScale = asset.renderScale;
            savedMsaa = asset.msaaSampleCount;
            // Remember the asset's own settings and go back to them on disable.
            savedShadowDistance = asset.shadowDistance;
            // Only raises the shadow distance; a larger asset value is kept.
            asset.shadowDistance = Mathf.Max(asset.shadowDistance, shadowDistance);
            // Includes inactive cameras so later-enabled ones also run post-processing.
            foreach (Camera cam in FindObjectsByType<Camera>(FindObjectsInactive.Include))
            {
                UniversalAdditionalCameraData data = cam.GetUniversalAdditionalCameraData();
                if (data != null) data.renderPostProcessing = true;
            }
            Apply();
        }

        private void Apply()
        {
            if (asset == null) return;
            // Scale is lines over screen height: 270 on a 1080-pixel screen gives 0.25, clamped to
            // 0.2 to 1.
            asset.renderScale = on ? Mathf.Clamp((float)targetLines / Mathf.Max(1, Screen.height), 0.2f, 1f) : savedScale;
            // MSAA is forced off in pixel mode and the saved count comes back when toggled off.
            asset.msaaSampleCount = on ? 1 : savedMsaa;
            asset.upscalingFilter = on ? UpscalingFilterSelection.Point : UpscalingFilterSelection.Auto;
        }

        private void Update()
        {
            if (Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame)
            {
                on = !on;
                Apply();
            }
            // Cheap belt-and-braces: another script flipping the asset's renderScale
            // back to 1 wins if we only set it once.
            if (on && asset != null && Time.frameCount % 60 == 0) Apply();
        }

        private void OnDisable()
        {
            if (asset == null) return;
            asset.renderScale = savedScale;
            asset.msaaSampleCount = savedMsaa;
            asset.shadowDistance = savedShadowDistance;
            // The filter is set to Auto rather than restored, since its earlier value is not
            // saved.
            asset.upscalingFilter = UpscalingFilterSelection.Auto;
        }
    }
}
