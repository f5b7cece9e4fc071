/*
 * Pulses an optional child Light's intensity and the sprite's RGB between minIntensity and
 * maxIntensity on a sine wave. Each instance starts at a random phase.
 */
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    // 光桥：脉动亮度效果。
    public class LightBridge2D : MonoBehaviour
    {
        [SerializeField] float pulseSpeed = 1.5f;
        [SerializeField] float minIntensity = 0.6f;
        [SerializeField] float maxIntensity = 1.2f;

        Light attachedLight;
        SpriteRenderer spriteRenderer;
        Color baseColor;
        float timeOffset;

        void Start()
        {
            attachedLight = GetComponentInChildren<Light>();
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
                baseColor = spriteRenderer.color;
            timeOffset = Random.value * 6.28f;
        }

        void Update()
        {
            float t = Time.time + timeOffset;
            // The sine is mapped from [-1, 1] to [0, 1]; with defaults, the midpoint gives 0.9 and
            // the peak brightens RGB to 1.2 times the base.
            float intensity = Mathf.Lerp(minIntensity, maxIntensity, (Mathf.Sin(t * pulseSpeed) + 1f) * 0.5f);

            if (attachedLight != null)
                attachedLight.intensity = intensity;

            // Brightness only: the sprite keeps its own alpha.
            if (spriteRenderer != null)
                spriteRenderer.color = new Color(baseColor.r * intensity, baseColor.g * intensity, baseColor.b * intensity, baseColor.a);
        }
    }
}
