using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Makes a 2D sprite rotate continuously and float up and down.
    /// </summary>
    public class SpiralStair2D : MonoBehaviour
    {
        [SerializeField] private float rotationSpeed = 15f;
        [SerializeField] private float floatAmplitude = 0.1f;
        [SerializeField] private float floatSpeed = 0.8f;
        
        private Vector3 startPos;
        private float timeOffset;

        private void Start()
        {
            startPos = transform.localPosition;
            // Add a random offset so multiple objects don't float in perfect sync
            timeOffset = Random.value * 6.28f;
        }

        private void Update()
        {
            // Hovering up and down
            float newY = Mathf.Sin((Time.time + timeOffset) * floatSpeed) * floatAmplitude;
            // Y is set from the start position each frame rather than added to, so the float never
            // drifts. Any other change to localPosition is overwritten.
            transform.localPosition = startPos + new Vector3(0f, newY, 0f);

            // Spinning around Z axis (for 2D)
            transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
        }
    }
}
