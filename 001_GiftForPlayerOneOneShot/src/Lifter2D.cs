/*
 * On the first player trigger contact, sets that body's vertical velocity to liftSpeed and keeps
 * its horizontal speed at least minForward for a set time. The lifter stays 0.6 above the body
 * meanwhile. When time runs out it releases the body, floats up and right while fading over three
 * seconds, and deactivates. Carrying is true only during the lift, and Used stays true afterward,
 * so it never triggers twice.
 */
using System.Collections;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// 升降机：兔子撞上 → 匀速上浮，期间水平速度不低于 minForward。
    /// 时间到后漂离、淡出消失。
    [RequireComponent(typeof(BoxCollider2D))]
    [DefaultExecutionOrder(200)] // 晚于 PlayerMotor2D：覆盖当帧速度
    public sealed class Lifter2D : MonoBehaviour
    {
        [SerializeField] float liftSpeed = 4.6f;
        [SerializeField] float seconds = 2.8f;
        [SerializeField] float minForward = 2.5f;

        public bool Used => used;
        public bool Carrying => carried != null;

        Rigidbody2D carried;
        float left;
        bool used;

        /// <summary>
        /// minForward is not among the parameters and keeps its serialized value.
        /// </summary>
        public void Configure(float speed, float duration) { liftSpeed = speed; seconds = duration; }

        void OnTriggerEnter2D(Collider2D other)
        {
            var m = other.GetComponentInParent<PlayerMotor2D>();
            if (m == null || used) return;
            used = true;
            carried = m.Body;             // 碰撞时刻的那只兔子
            left = seconds;
            // 上浮期间抬头
            var rs = m.GetComponent<RabbitSprite>();
            rs?.Play("lift", 0.6f, 1f);
            rs?.HoldPose("wide", seconds);
        }

        void FixedUpdate()
        {
            if (carried == null) return;
            left -= Time.fixedDeltaTime;
            // A faster running speed is kept; only slower motion is raised to minForward.
            float vx = Mathf.Max(carried.linearVelocity.x, minForward);
            // Vertical velocity is overwritten every physics step, so gravity does not build up;
            // with defaults the climb is about 4.6 × 2.8 ≈ 12.9 units.
            carried.linearVelocity = new Vector2(vx, liftSpeed);
            // 升降机跟着兔子走
            transform.position = new Vector3(carried.position.x, carried.position.y + 0.6f, transform.position.z);
            if (left <= 0f)
            {
                // Clearing carried first stops FixedUpdate from driving the body while the fade
                // runs.
                carried = null; StartCoroutine(FloatAway());
            }
        }

        IEnumerator FloatAway()
        {
            var sr = GetComponentInChildren<SpriteRenderer>();
            for (float t = 0; t < 3f; t += Time.deltaTime)
            {
                transform.position += new Vector3(0.6f, 2.5f, 0) * Time.deltaTime;
                // Alpha falls from 1 toward 0 over three seconds while RGB is kept.
                if (sr != null) sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1 - t / 3f);
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
