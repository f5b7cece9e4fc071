/*
 * Each frame moves the object from its Awake local position along the velocity direction by the
 * accumulated distance, wrapping or bouncing over loopDistance when that is positive, then adds a
 * sine bob on local y.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    /// <summary>
    /// Linear-axis ambience for floating set pieces, with an optional
    /// vertical bob. Travel along the velocity axis either runs forever,
    /// wraps or ping-pongs over the loop distance.
    /// </summary>
    public sealed class AmbientMover : MonoBehaviour
    {
        [SerializeField] private Vector3 velocity = Vector3.right;
        [Tooltip("0 = keep moving forever.")]
        [SerializeField, Min(0f)] private float loopDistance = 10f;
        [SerializeField] private bool pingPong;
        [SerializeField, Min(0f)] private float bobAmplitude;
        [SerializeField, Min(0f)] private float bobFrequency = 1f;

        private Vector3 origin;
        private float travelled;
        private float phase;

        private void Awake()
        {
            origin = transform.localPosition;
            // Offsets the bob by start position, so copies placed apart bob out of step; origin
            // (10, 0, 2) gives 3.7 + 2 = 5.7.
            phase = origin.x * 0.37f + origin.z;
        }

        private void Update()
        {
            float speed = velocity.magnitude;
            travelled += speed * Time.deltaTime;
            // With loopDistance 10 and travelled 13, Repeat gives 3 and PingPong gives 7.
            float d = loopDistance <= 0f
                ? travelled
                : pingPong
                    ? Mathf.PingPong(travelled, loopDistance)
                    : Mathf.Repeat(travelled, loopDistance);
            // Zero velocity leaves the object at origin instead of dividing by zero.
            Vector3 local = origin + (speed > 0f ? velocity / speed * d : Vector3.zero);
            if (bobAmplitude > 0f)
            {
                local.y += Mathf.Sin((Time.time + phase) * bobFrequency * Mathf.PI * 2f) * bobAmplitude;
            }
            transform.localPosition = local;
        }
    }
}
