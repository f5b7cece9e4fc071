using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// Gentle idle motion. Continuous spin, a pendulum sway that reverses, a
    /// breathing scale and an optional card-like flip, alone or combined.
    /// Scale and rotation only.
    /// </summary>
    public sealed class Spinner : MonoBehaviour
    {
        [SerializeField]
        private float spinDegreesPerSecond;

        [SerializeField]
        private float swayDegrees;

        [SerializeField]
        private float swayHz = 0.4f;

        [SerializeField]
        private float breathe;

        [SerializeField]
        private bool flipLikeCard;

        private Quaternion baseRot;
        private Vector3 baseScale;
        private float phase;

        public void Configure(
            float spin,
            float sway = 0f,
            float hz = 0.4f,
            float breatheAmount = 0f,
            bool card = false)
        {
            spinDegreesPerSecond = spin;
            swayDegrees = sway;
            swayHz = hz;
            breathe = breatheAmount;
            flipLikeCard = card;
        }

        private void Awake()
        {
            baseRot = transform.localRotation;
            baseScale = transform.localScale;
            // A phase taken from world X keeps spinners in different places out of step without
            // random numbers. Objects at the same X move in unison.
            phase = transform.position.x * 0.37f;
        }

        private void Update()
        {
            float t = Time.time + phase;
            // The spin angle is absolute (rate × time), not accumulated, so the rotation is
            // recomputed from baseRot every frame and never drifts.
            Quaternion turn = Quaternion.Euler(
                0f, 0f,
                spinDegreesPerSecond * t
                + Mathf.Sin(t * swayHz * Mathf.PI * 2f) * swayDegrees);
            transform.localRotation = baseRot * turn;

            // With breathe = 0.1, the scale swings between 0.9 and 1.1 of its base. A value above
            // 1 passes through zero and inverts the scale.
            Vector3 scale = baseScale * (1f + breathe * Mathf.Sin(t * 1.3f));
            // Cards flip by scaling X with a cosine, passing edge-on and
            // showing their mirrored side in between.
            if (flipLikeCard) scale.x *= Mathf.Cos(t * 1.4f);
            transform.localScale = scale;
        }
    }
}
