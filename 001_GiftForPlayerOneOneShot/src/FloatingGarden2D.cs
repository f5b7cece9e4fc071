/*
 * Bobs the object vertically and rocks it around z relative to its starting local pose, using sine
 * waves. Each instance gets a random phase, so copies drift out of sync.
 */
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    // 漂浮物：轻微的垂直浮动与旋转。
    public class FloatingGarden2D : MonoBehaviour
    {
        [SerializeField] float floatAmplitude = 0.2f;
        [SerializeField] float floatSpeed = 0.6f;
        [SerializeField] float rotationAmount = 2f;

        Vector3 startPos;
        Quaternion startRot;
        float timeOffset;

        void Start()
        {
            startPos = transform.localPosition;
            startRot = transform.localRotation;
            // 6.28 is about 2π, so the offset covers one full sine cycle.
            timeOffset = Random.value * 6.28f;
        }

        void Update()
        {
            float t = Time.time + timeOffset;
            float offset = Mathf.Sin(t * floatSpeed) * floatAmplitude;
            // The rock runs at 0.7 times the bob frequency, so the two motions do not repeat
            // together.
            float rot = Mathf.Sin(t * floatSpeed * 0.7f) * rotationAmount;

            transform.localPosition = startPos + new Vector3(0, offset, 0);
            transform.localRotation = startRot * Quaternion.Euler(0, 0, rot);
        }
    }
}
