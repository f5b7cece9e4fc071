/*
 * Moves a kinematic platform vertically from its start position in one of two modes; k, the lift
 * fraction from 0 to 1, is written by both. PingPong eases up and down continuously from Time.time
 * alone. Elevator boards a PlayerMotor2D standing on top, suspends its auto-run and eases up over
 * half a period. It releases the rider at the top or when the rider steps off. After 2.5 seconds
 * it lowers linearly, and it accepts a new rider only once fully down.
 */
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// 升降平台的两种方式：
    /// · PingPong —— 来回升降的平台：与是否有人站上去无关。
    /// · Elevator —— 电梯：从顶面站上去才启动，升到顶后放手，停留片刻再降回原处。
    /// 两者都用 MovePosition 移动运动学刚体。
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class LiftPlatform2D : MonoBehaviour
    {
        public enum Mode { PingPong, Elevator }

        [SerializeField] Mode mode;
        [SerializeField] float rise = 6f;         // 升程（米）
        [SerializeField] float period = 7f;       // 一个来回的秒数（电梯上行用一半）

        /// 升程
        public float Rise => rise;
        public Mode Kind => mode;
        public float Progress => k;
        /// <summary>
        /// Incremented once per boarding, not per collision frame.
        /// </summary>
        public int Rides { get; private set; }     // 电梯被搭乘的次数

        Rigidbody2D rb;
        Collider2D surface;
        Vector2 origin;      // 初始位置
        PlayerMotor2D rider; // 电梯：当前搭乘者
        float k;             // 0..1 升起程度
        float riddenFor, awayFor;
        bool arrived;        // 到顶放手后置位：降回原处前不再接客

        public void Configure(float height, float seconds, Mode m = Mode.PingPong)
        { rise = height; period = seconds; mode = m; }

        void Awake()
        {
            rb = GetComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.interpolation = RigidbodyInterpolation2D.Interpolate;
            surface = GetComponent<Collider2D>();
            // origin is captured once here, so calling Configure later changes rise and period but
            // not the base position.
            origin = rb.position;
        }

        void OnCollisionStay2D(Collision2D c)
        {
            if (mode != Mode.Elevator || rider != null || arrived) return;
            var m = c.collider.GetComponentInParent<PlayerMotor2D>();
            // The body must be at or above the collider's top edge, so contact from the side or
            // below does not board.
            if (m == null || surface == null || m.Body.position.y < surface.bounds.max.y) return; // 只从顶面站上
            rider = m;
            riddenFor = 0f;
            Rides++;
            // 搭乘期间停掉自动奔跑
            rider.AutoRunOwner = this; rider.AutoRunWeight = 0f;
            // 抬头，持续上升期间
            var rs = rider.GetComponent<RabbitSprite>();
            rs?.Play("lift", 0.6f, 1f);
            // The pose lasts 60% of the period, a little longer than the 50% ascent.
            rs?.HoldPose("wide", period * 0.6f);
        }

        void FixedUpdate()
        {
            if (mode == Mode.PingPong)
            {
                // 0→1→0 往返
                k = Mathf.SmoothStep(0f, 1f, Mathf.PingPong(Time.time / (period * 0.5f), 1f));
                rb.MovePosition(origin + new Vector2(0f, rise * k));
                return;
            }
            if (rider != null)
            {
                riddenFor += Time.fixedDeltaTime;
                // ease-in-out 上升到顶
                k = Mathf.Clamp01(riddenFor / (period * 0.5f));
                rb.MovePosition(origin + new Vector2(0f, rise * Mathf.SmoothStep(0f, 1f, k)));
                // 到顶或兔子离开平台就放手
                bool off = Mathf.Abs(rider.Body.position.x - rb.position.x) > 3 || rider.Body.position.y < rb.position.y - 1f;
                if (k >= 1f || off) LetGo();
            }
            else
            {
                awayFor += Time.fixedDeltaTime;
                // awayFor resets only in LetGo; with k at 0 (before any ride or after descent),
                // nothing moves.
                if (awayFor < 2.5f || k <= 0f) return;
                // 放手 2.5 秒后下降，回到原处
                k = Mathf.MoveTowards(k, 0f, Time.fixedDeltaTime / period);
                rb.MovePosition(origin + new Vector2(0f, rise * Mathf.SmoothStep(0f, 1f, k)));
                // Also reached after an early release partway up, so a new rider can board only
                // once the platform is fully down.
                if (k <= 0f) arrived = false; // 回到原处：可再次搭乘
            }
        }

        void LetGo()
        {
            // Restores auto-run only if this platform still owns it, so an owner that took over
            // since boarding is not overwritten.
            if (rider.AutoRunOwner == this) { rider.AutoRunWeight = 1f; rider.AutoRunOwner = null; }
            rider = null;
            arrived = true;
            awayFor = 0f;
        }
    }
}
