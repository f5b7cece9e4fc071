/*
 * Takes over a player's Rigidbody2D velocity for a set time after its first trigger contact. It
 * drives the body upward at lift for the first 30% of that time, then caps the fall at sink while
 * keeping horizontal speed at least forward. Meanwhile the glider sits above the body and sways.
 * When time runs out it releases the body, drifts off while fading over four seconds, and
 * deactivates. used never resets, so each glider carries once.
 */
using System.Collections;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// 滑翔伞：兔子撞上去后接管它的速度：开头一段以 lift 上浮，之后下坠被截到 sink，
    /// 水平速度不低于 forward；伞跟在兔子上方轻轻摇摆，时间到后飘走淡出。
    [RequireComponent(typeof(BoxCollider2D))]
    [DefaultExecutionOrder(200)] // 晚于 PlayerMotor2D：覆盖当帧速度
    public sealed class Glider2D : MonoBehaviour
    {
        [SerializeField][Min(0.5f)] float seconds = 3.2f;
        [SerializeField] float lift = 4.0f, sink = -1.0f, forward = 5.5f;

        public bool Used => used;
        public void Configure(float duration, float up, float fall, float speed)
        { seconds = duration; lift = up; sink = fall; forward = speed; }

        Rigidbody2D carried;
        float left;
        bool used;

        void OnTriggerEnter2D(Collider2D other)
        {
            var m = other.GetComponentInParent<PlayerMotor2D>();
            // Only the first player contact counts; later touches, including by the same player,
            // are ignored.
            if (m == null || used) return;
            used = true;
            carried = m.Body;             // 碰撞时刻的那只兔子
            left = seconds;
            // 抬头“喔”
            var rs = m.GetComponent<RabbitSprite>();
            rs?.Play("whoosh", 0.45f, 0.9f);
            rs?.HoldPose("wide", seconds);
        }

        void FixedUpdate()
        {
            if (carried == null) return;
            left -= Time.fixedDeltaTime;
            // 开头 30% 的时间上浮，之后缓降
            bool rising = 1f - left / seconds < 0.3f;
            // Max with the negative sink keeps any upward speed the body has but limits falling to
            // 1 unit per second by default.
            float vy = rising ? lift : Mathf.Max(carried.linearVelocity.y, sink);
            carried.linearVelocity = new Vector2(Mathf.Max(carried.linearVelocity.x, forward), vy);
            // 伞在兔子上方，轻轻摇摆
            transform.position = new Vector3(carried.position.x + 0.2f, carried.position.y + 1.4f, transform.position.z);
            // Swings ±8 degrees around a base tilt of -10 degrees.
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.time * 3f) * 8f - 10f);
            // carried is cleared before the coroutine starts, so later FixedUpdate calls stop
            // steering the body.
            if (left <= 0f) { carried = null; StartCoroutine(Away()); }
        }

        IEnumerator Away()
        {
            var sr = GetComponentInChildren<SpriteRenderer>();
            for (float t = 0; t < 4f; t += Time.deltaTime)
            {
                transform.position += new Vector3(1.5f, 2f, 0) * Time.deltaTime;
                // Alpha falls linearly from 1 toward 0 over the four seconds while RGB is kept.
                if (sr != null) sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1 - t / 4f);
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
