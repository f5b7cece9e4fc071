using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Gentle hover for skybound birds: bob up and down around home while
    /// gliding side to side, with independent frequencies and a random
    /// time offset per bird.
    /// </summary>
    public class BirdFloat2D : MonoBehaviour
    {
        [SerializeField] private float floatAmplitude = 0.15f;
        [SerializeField] private float floatSpeed = 1.2f;
        [SerializeField] private float sideAmplitude = 0.08f;
        [SerializeField] private float sideSpeed = 0.8f;

        private Vector3 startPos;
        private float timeOffset;

        /// <summary>
        /// Home is taken on Start, so any placement made before then becomes the centre of the
        /// hover.
        /// </summary>
        private void Start()
        {
            startPos = transform.localPosition;
            // 6.28 ≈ 2π, spreading phases over a full cycle so birds don't bob in step.
            timeOffset = Random.value * 6.28f;
        }

        private void Update()
        {
            float t = Time.time + timeOffset;
            // Bob and glide use separate speeds, so the path is a slow figure, not a line.
            float floatY = Mathf.Sin(t * floatSpeed) * floatAmplitude;
            float sideX = Mathf.Sin(t * sideSpeed) * sideAmplitude;

            transform.localPosition = startPos + new Vector3(sideX, floatY, 0f);
        }
    }
}
