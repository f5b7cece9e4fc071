using System.Collections;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// A playground installation: walk up, press jump, it takes over the
    /// character and does its thing. Swing, slide, trampoline, seesaw - they
    /// all end by handing motion back with a velocity, so the player lands
    /// moving.
    ///
    /// While it owns the character it stops simulating the motor's body and
    /// drives the transform itself.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public sealed class Playable2D : MonoBehaviour
    {
        public enum Kind
        {
            Swing,
            Slide,
            Trampoline,
            Seesaw,
            SpringRider,
        }

        [SerializeField] private Kind kind;

        /// <summary>Where playtime happens - the seat, the top of the slide.</summary>
        [SerializeField] private Transform seat;

        /// <summary>The thing that visibly moves.</summary>
        [SerializeField] private Transform pivot;

        /// <summary>Slide only: where you stand, and where you land.</summary>
        [SerializeField] private Vector3 ladderTop;
        [SerializeField] private Vector3 slideEnd;

        /// <summary>The shape you are meant to want, glowing when you're near.</summary>
        [SerializeField] private SpriteRenderer highlight;

        /// <summary>Parts that swell gently while the player is near.</summary>
        [SerializeField] private Transform[] breathe;

        private PlayerMotor2D motor;
        private PlayerInputRouter input;
        private RabbitSprite rabbit;
        private bool inside;
        private bool riding;
        private bool prevJump;
        private float swingT;
        private float amplitude;
        private float nearT;
        private Vector3[] baseScales;
        [SerializeField] private string hint = "按跳跃键来交互\nPress Jump to interact";
        private Vector3 pivotBaseScale;
        private Quaternion pivotBaseRotation;

        public bool Riding => riding;
        public bool PlayerNear => inside && !riding;
        public Kind Type => kind;

        /// <summary>How many times the player has climbed on.</summary>
        public int Rides { get; private set; }

        // ==================================================================
        // construction
        // ==================================================================

        public void Configure(Kind k, Transform seatT, Transform pivotT, Vector3 top, Vector3 end,
                              SpriteRenderer glow, params Transform[] swell)
        {
            kind = k;
            seat = seatT;
            pivot = pivotT;
            ladderTop = top;
            slideEnd = end;
            highlight = glow;
            breathe = swell;

            GetComponent<BoxCollider2D>().isTrigger = true;
            // Awake has already run for a piece added in code; the new parts' rest pose is taken again.
            Awake();
        }

        private void Awake()
        {
            // Guarded so Update can loop over breathe without a null check when nothing was
            // assigned.
            if (breathe == null) breathe = new Transform[0];
            baseScales = new Vector3[breathe.Length];
            for (int i = 0; i < breathe.Length; i++)
                if (breathe[i] != null) baseScales[i] = breathe[i].localScale;

            if (pivot != null)
            {
                // The rest pose is captured once so every later rotation and squash is applied
                // relative to it rather than accumulating.
                pivotBaseScale = pivot.localScale;
                pivotBaseRotation = pivot.localRotation;
            }
        }

        // ==================================================================
        // presence + prompt
        // ==================================================================

        private void OnTriggerEnter2D(Collider2D other)
        {
            var m = other.GetComponentInParent<PlayerMotor2D>();
            if (m == null) return;
            motor = m;
            input = m.GetComponent<PlayerInputRouter>();
            rabbit = m.GetComponent<RabbitSprite>();
            inside = true;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // Only the motor that entered clears presence; other colliders leaving the trigger are
            // ignored.
            if (motor != null && other.GetComponentInParent<PlayerMotor2D>() == motor)
                inside = false;
        }

        private void OnDisable()
        {
            // Clears this piece's prompt so it does not stay on screen after the component is
            // switched off.
            if (OneShotDirector.Instance != null)
                OneShotDirector.Instance.Story.ClearHint(this);
        }

        private void Update()
        {
            bool near = PlayerNear;

            // The strongest imperative in the game: you can already see the
            // next shape, it's inviting, and the button does a thing.
            nearT = Mathf.MoveTowards(nearT, near ? 1f : 0f, Time.deltaTime * 3f);
            // w runs 0..1 about 0.64 times a second; glow alpha then ranges 0.5..0.8 and the swell
            // 0..5% at full nearness.
            float w = 0.5f + 0.5f * Mathf.Sin(Time.time * 4f);
            if (highlight != null)
            {
                var c = highlight.color;
                c.a = nearT * (0.5f + 0.3f * w);
                highlight.color = c;
            }
            for (int i = 0; i < breathe.Length; i++)
            {
                if (breathe[i] != null)
                    breathe[i].localScale = baseScales[i] * (1f + nearT * 0.05f * w);
            }

            if (OneShotDirector.Instance != null)
            {
                if (near) OneShotDirector.Instance.Story.Hint(this, transform.position + Vector3.up * 3.6f, hint);
                else      OneShotDirector.Instance.Story.ClearHint(this);
            }

            // Idle motion the player watched from outside: the swing keeps a
            // small rhythmic sway, and swings out wide once she gets on.
            if (kind == Kind.Swing && pivot != null)
            {
                swingT += Time.deltaTime;
                // Eases toward 42° while ridden and back to 6° when idle; rising at 9°/s takes
                // about 4 s to reach full swing, falling at 14°/s takes about 2.6 s.
                amplitude = Mathf.MoveTowards(amplitude, riding ? 42f : 6f, Time.deltaTime * (riding ? 9f : 14f));
                pivot.localRotation = pivotBaseRotation *
                                      Quaternion.Euler(0f, 0f, Mathf.Sin(swingT * 2.1f) * amplitude);
            }

            if (input == null || motor == null) return;

            bool jump = input.JumpHeld;
            bool pressed = jump && !prevJump;
            prevJump = jump;

            // The height check stops a press from mid-air well above the piece from starting a
            // ride; only a feet position under 3 units above the origin counts. Rides is counted
            // before the coroutine starts, so it tallies presses that began a ride.
            if (near && pressed && motor.Body.position.y < transform.position.y + 3f)
            {
                Rides++;
                StartCoroutine(Ride());
            }
        }

        // ==================================================================
        // the ride
        // ==================================================================

        private IEnumerator Ride()
        {
            Grab(true);
            switch (kind)
            {
                case Kind.Swing: yield return Swing(); break;
                case Kind.Slide: yield return Slide(); break;
                case Kind.Trampoline: yield return Trampoline(); break;
                case Kind.Seesaw: yield return Seesaw(); break;
                default: yield return SpringRider(); break;
            }
        }

        /// <summary>
        /// Turning off simulation makes the body ignore physics so Place can set the position each
        /// frame; velocity is zeroed first so nothing carries over when simulation resumes.
        /// </summary>
        private void Grab(bool on)
        {
            var body = motor.Body;
            body.linearVelocity = Vector2.zero;
            body.simulated = !on;
            riding = on;
        }

        private void Release(Vector2 velocity)
        {
            // Grab(false) zeroes velocity, so the launch velocity must be set after it, not
            // before.
            Grab(false);
            motor.Body.linearVelocity = velocity;
        }

        private void Place(Vector3 feet)
        {
            // Callers pass a feet position; 0.9 lifts it to the body origin. Slide and Trampoline
            // subtract the same 0.9 to recover the current feet.
            Vector3 p = feet + new Vector3(0f, 0.9f, 0f);
            // Keeps the character's own depth so the seat's z never moves it in front of or behind
            // other sprites.
            p.z = motor.transform.position.z;
            motor.transform.position = p;
            // Transform and body are both set because the body is not simulated and would
            // otherwise report a stale position.
            motor.Body.position = p;
        }

        private IEnumerator Swing()
        {
            rabbit?.Play("creak", 0.5f, 1f);
            rabbit?.HoldPose("smile", 999f);
            // prev starts true so the jump still held from the grab is not read as a fresh press;
            // the player must release and press again to let go.
            bool prev = true; // catch the jump that grabbed it
            float held = 0f;
            float lastPhase = 0f;
            while (true)
            {
                Place(seat.position);
                held += Time.deltaTime;

                // Uses the same swingT * 2.1 as the pivot sway in Update, so the phase wraps from
                // 2π back to 0 once per full cycle and the creak stays in step with the drawn
                // swing.
                float phase = Mathf.Repeat(swingT * 2.1f, Mathf.PI * 2f);
                // The creak lands at the end of each arc, not evenly on a timer.
                if (phase < lastPhase) rabbit?.Play("creak", 0.25f, Random.Range(0.9f, 1.1f));
                lastPhase = phase;

                bool jump = input.JumpHeld;
                bool pressed = jump && !prev;
                prev = jump;

                // After a moment on the seat, push or tap to let go.
                if (held > 0.8f && (Mathf.Abs(input.Move) > 0.1f || pressed)) break;
                yield return null;
            }

            float dir = Mathf.Abs(input.Move) > 0.1f ? Mathf.Sign(input.Move) : 1f;
            Release(new Vector2(dir * 5f, 9f));
            rabbit?.Play("jump", 0.4f, 1f);
            rabbit?.HoldPose("wide", 0.6f);
        }

        private IEnumerator Slide()
        {
            Vector3 foot = motor.transform.position - new Vector3(0f, 0.9f, 0f);
            Vector3 top = transform.TransformPoint(ladderTop);
            Vector3 end = transform.TransformPoint(slideEnd);

            rabbit?.HoldPose("smile", 2f);

            // Climb the ladder - brief, because it tells you what you're about
            // to get good at and then gets out of the way.
            float t = 0f;
            while (t < 0.9f)
            {
                float k = t / 0.9f;
                Vector3 at = Vector3.Lerp(foot, top, k) +
                             new Vector3(0f, Mathf.Abs(Mathf.Sin(k * Mathf.PI * 4f)) * 0.12f, 0f);
                Place(at);
                yield return null;
                t += Time.deltaTime;
            }

            // The decision point: you arrive at the top and there's a shape
            // there, so you head for it instead of pressing anything again.
            rabbit?.Play("whoosh", 0.6f, 1f);
            rabbit?.HoldPose("wide", 1.1f);
            t = 0f;
            while (t < 0.9f)
            {
                float k = t / 0.9f;
                // k*k starts slow and accelerates, like sliding down; the launch direction follows
                // from which side slideEnd lies.
                Place(Vector3.Lerp(top, end, k * k));
                yield return null;
                t += Time.deltaTime;
            }
            Release(new Vector2(Mathf.Sign(end.x - top.x) * 6f, 1.5f));
            rabbit?.HoldPose("smile", 0.8f);
        }

        private IEnumerator Trampoline()
        {
            Vector3 center = transform.position + new Vector3(0f, 0.7f, 0f);
            Vector3 from = motor.transform.position - new Vector3(0f, 0.9f, 0f);

            float t = 0f;
            while (t < 0.3f)
            {
                Place(Vector3.Lerp(from, center, t / 0.3f) +
                      Vector3.up * Mathf.Sin(t / 0.3f * Mathf.PI) * 0.8f);
                yield return null;
                t += Time.deltaTime;
            }

            // Each bounce goes higher, lasts longer and rings a little higher.
            float[] peaks = { 1.6f, 2.8f, 4.2f };
            foreach (float peak in peaks)
            {
                rabbit?.Play("boing", 0.6f, 0.85f + peak * 0.08f);
                rabbit?.HoldPose("wide", 0.9f);
                // Higher peaks last longer: 1.6 gives 0.642 s, 2.8 gives 0.786 s, 4.2 gives 0.954
                // s.
                float dur = 0.45f + peak * 0.12f;
                for (t = 0f; t < dur; t += Time.deltaTime)
                {
                    float k = t / dur;
                    // 4·peak·k(1−k) is a parabola that is zero at both ends and reaches exactly
                    // peak at k = 0.5.
                    Place(center + Vector3.up * (4f * peak * k * (1f - k)));
                    // Squash runs only over the first 12% of each bounce, falling from 0.6 to 0.
                    Squash(k < 0.12f ? (0.12f - k) * 5f : 0f);
                    yield return null;
                }
                Squash(0.5f);

                // A pivot with a Bouncer2D animates itself through Kick; Squash leaves such a
                // pivot alone.
                if (pivot != null && pivot.TryGetComponent<Bouncer2D>(out var bouncer)) bouncer.Kick();
                yield return new WaitForSeconds(0.06f);
            }

            Squash(0f);
            Release(new Vector2(3f, 11f));
            rabbit?.Play("boing", 0.7f, 1.2f);
        }

        private void Squash(float k)
        {
            // k = 0.5 widens the pivot by 12.5% and flattens it by 20%.
            if (pivot == null || pivot.GetComponent<Bouncer2D>() != null) return;
            pivot.localScale = new Vector3(
                pivotBaseScale.x * (1f + k * 0.25f),
                pivotBaseScale.y * (1f - k * 0.4f),
                pivotBaseScale.z);
        }

        private IEnumerator Seesaw()
        {
            // You stand on one end - the far end lifts, which *is* the point:
            // standing at the near end sends you up.
            Vector3 seatPos = transform.position + new Vector3(-1.6f, 0.4f, 0f);
            Place(seatPos);
            rabbit?.HoldPose("smile", 2.2f);

            // Rock once so you feel the other end available before you use it.
            float t = 0f;
            while (t < 1.6f)
            {
                // One full sine cycle over 1.6 s rocks to +14° and -14° and returns to level
                // before the push.
                float ang = Mathf.Sin(t / 1.6f * Mathf.PI * 2f) * 14f;
                if (pivot != null) pivot.localRotation = pivotBaseRotation * Quaternion.Euler(0f, 0f, ang);
                // The seat sits 1.6 units from the pivot, so its height follows the sine of the
                // tilt; 18° lifts it about 0.49.
                Place(seatPos + new Vector3(0f, Mathf.Sin(ang * Mathf.Deg2Rad) * 1.6f, 0f));
                yield return null;
                t += Time.deltaTime;
            }

            // Down, then up - the far end comes down and you leave it.
            rabbit?.Play("creak", 0.5f, 1f);
            t = 0f;
            while (t < 0.25f)
            {
                float ang = Mathf.Lerp(0f, 18f, t / 0.25f);
                if (pivot != null) pivot.localRotation = pivotBaseRotation * Quaternion.Euler(0f, 0f, ang);
                Place(seatPos + new Vector3(0f, Mathf.Sin(ang * Mathf.Deg2Rad) * 1.6f, 0f));
                yield return null;
                t += Time.deltaTime;
            }
            Release(new Vector2(3.5f, 12f));
            rabbit?.Play("jump", 0.5f, 1.2f);
            rabbit?.HoldPose("wide", 0.8f);

            // It settles back - being seen to settle is what makes it whole.
            t = 0f;
            // This settling runs after Release, while the character already moves freely; the
            // wobble fades out as t reaches 1.
            while (t < 1f)
            {
                if (pivot != null)
                    pivot.localRotation = pivotBaseRotation *
                        Quaternion.Euler(0f, 0f, Mathf.Lerp(18f, 0f, t) + Mathf.Sin(t * 12f) * (1f - t) * 4f);
                yield return null;
                t += Time.deltaTime;
            }
        }

        private IEnumerator SpringRider()
        {
            Vector3 seatPos = seat != null ? seat.position : transform.position + new Vector3(0f, 0.9f, 0f);
            rabbit?.HoldPose("smile", 2.8f);
            const float dur = 2.6f;
            for (float t = 0f; t < dur; t += Time.deltaTime)
            {
                // The decay divides by 3.2, not by the 2.6 duration, so the rocking is still about
                // 19% strong when the ride ends.
                float ang = Mathf.Sin(t * 7f) * 16f * (1f - t / 3.2f);
                if (pivot != null) pivot.localRotation = pivotBaseRotation * Quaternion.Euler(0f, 0f, ang);
                Place(seatPos + new Vector3(Mathf.Sin(ang * Mathf.Deg2Rad) * 0.5f, 0f, 0f));
                // Fires a boing near the start of each 7 rad/s cycle; the 0.12 window may catch
                // more than one frame at high frame rates.
                if (Mathf.Repeat(t * 7f, Mathf.PI * 2f) < 0.12f)
                    rabbit?.Play("boing", 0.3f, Random.Range(0.95f, 1.1f));
                yield return null;
            }
            // The rotation is reset before release because the decay never reaches zero on its
            // own.
            if (pivot != null) pivot.localRotation = pivotBaseRotation;
            Release(new Vector2(3f, 7f));
        }
    }
}
