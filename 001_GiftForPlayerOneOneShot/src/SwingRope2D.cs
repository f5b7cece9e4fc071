using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// A swing rope: on contact it takes the rabbit into an arc from one side to the other and
    /// lets her go with a fixed throw velocity. After a release it ignores her for a short cooldown.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public sealed class SwingRope2D : MonoBehaviour
    {
        [SerializeField, Min(0.5f)] private float length = 3f;
        [SerializeField] private Vector2 release = new Vector2(6.5f, 12f);
        [SerializeField, Min(0.2f)] private float seconds = 0.9f;
        [SerializeField] private Transform pivot;

        private bool busy;
        /// <summary>
        /// Starts well in the past so the 1.5 s cooldown in OnTriggerEnter2D has already elapsed on
        /// the first contact.
        /// </summary>
        private float lastUsed = -10f;
        private float sway;

        /// <summary>How many times she has swung on it.</summary>
        public int Swings { get; private set; }

        public void Configure(Transform p, float len, Vector2 throwVelocity, float duration)
        {
            pivot = p;
            length = len;
            release = throwVelocity;
            seconds = duration;
            GetComponent<BoxCollider2D>().isTrigger = true;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Blocks re-entry during a swing and for 1.5 s after release, so the trigger she
            // leaves through cannot grab her again at once.
            if (busy || Time.time - lastUsed < 1.5f) return;
            var motor = other.GetComponentInParent<PlayerMotor2D>();
            if (motor != null) StartCoroutine(Swing(motor));
        }

        void Update()
        {
            // An idle sway that is larger just after she has let go and dies down over time.
            if (busy || pivot == null) return;
            sway += Time.deltaTime;
            // Full amplitude for 0.5 s after release, then decays by e^-0.15 per second: about
            // 0.22 after ten more seconds.
            float amp = Mathf.Exp(-Mathf.Max(0f, Time.time - lastUsed - 0.5f) * 0.15f);
            pivot.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(sway * 1.6f) * 8f * amp + Mathf.Sin(sway * 1.6f) * 4f);
        }

        System.Collections.IEnumerator Swing(PlayerMotor2D m)
        {
            busy = true;
            Swings++;
            var body = m.Body;
            body.linearVelocity = Vector2.zero;
            // Physics is off during the arc so gravity and collisions cannot fight the position
            // written every frame.
            body.simulated = false;
            var rabbit = m.GetComponent<RabbitSprite>();
            rabbit?.Play("creak", 0.4f, 1.2f);
            // The pose outlasts the swing by 0.6 s, so she is still drawn wide just after release.
            rabbit?.HoldPose("wide", seconds + 0.6f);
            for (float t = 0; t < seconds; t += Time.deltaTime)
            {
                // From one side to the other: eased so she doesn't snap at the ends.
                float a = Mathf.Lerp(-35f, 55f, Mathf.SmoothStep(0, 1, t / seconds));
                pivot.localRotation = Quaternion.Euler(0, 0, a);
                // Hangs her length units down the rotated rope, plus a 0.2 offset; her own z is
                // kept so draw order does not change.
                var pos = pivot.position + pivot.rotation * new Vector3(0, -length, 0) + new Vector3(0, -0.2f, 0);
                pos.z = m.transform.position.z;
                m.transform.position = pos;
                body.position = pos;
                yield return null;
            }
            body.simulated = true;
            // The throw is fixed in world space and does not depend on the swing speed or on the
            // end angle.
            body.linearVelocity = release;
            rabbit?.Play("whoosh", 0.5f, 1.1f);
            lastUsed = Time.time;
            busy = false;
        }
    }
}
