/*
 * Drives a companion sprite along the player's route as a timed state machine. Init must run
 * first: it builds the sprite, a glow halo and a point light, places the companion at the meeting
 * x, and collects low obstacles between the meet and wave marks as hurdles. Each Update compares
 * the player's x with the meet, slow and wave marks to advance the state, computes the companion's
 * x, adds a separate jump height, and writes the final position. The public properties expose this
 * progress to other code. In the wave state it fades everything out and spawns drifting motes
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// <summary>
    /// A glowing companion: waits, walks up to meet the rabbit, turns to
    /// him, then runs alongside with a slow sine sway, hopping over low
    /// obstacles on the way. Past the slow mark he drops back behind the
    /// rabbit; at the wave mark he stops, waves, fades out with his lamp
    /// and glow, and leaves a handful of drifting light motes.
    /// </summary>
    public sealed class CompanionActor : MonoBehaviour
    {
        public bool Met { get; private set; }
        public bool Waved => state == State.Waving || state == State.Gone;
        public float StoppedAt => stoppedAt;
        /// <summary>
        /// Stays -1 until the fade finishes.
        /// </summary>
        public float GoneAt { get; private set; } = -1f;
        public bool Gone => state == State.Gone;
        public string StateName => state.ToString();

        private enum State { Waiting, Walking, Meeting, Running, Slowing, Waving, Gone }
        private Transform player;
        private Rigidbody2D body;
        private RabbitSprite rabbit;
        private SpriteRenderer sr, glow;
        private Light lamp;
        private Sprite[] frames;
        private State state;
        /// <summary>
        /// t is the time spent in the current state and is reset on most transitions; phase drives
        /// the running sway; y holds only the jump height.
        /// </summary>
        private float t, phase, y, meetX, slowX, waveX;
        private int motes;
        /// <summary>
        /// jumpT is negative while no jump is running; stoppedAt stays -1 until the wave starts.
        /// </summary>
        private float jumpT = -1f, stoppedAt = -1f;
        private float[] hurdles = new float[0];

        public void Init(Transform playerTransform, float meet, float slow, float wave)
        {
            player = playerTransform;
            body = player.GetComponent<Rigidbody2D>();
            rabbit = player.GetComponent<RabbitSprite>();
            meetX = meet; slowX = slow; waveX = wave;
            frames = OneShotAssets.Sheet("rabbit_companion");
            sr = gameObject.AddComponent<SpriteRenderer>();
            sr.sharedMaterial = OneShotAssets.DepthLitSpriteMaterial;
            sr.color = new Color(1f, 0.97f, 0.86f);
            sr.sortingOrder = 19;
            sr.sprite = frames.Length > 0 ? frames[0] : null;
            GameObject halo = new GameObject("glow");
            halo.transform.SetParent(transform, false);
            halo.transform.localPosition = new Vector3(0f, 1f, 0.05f);
            halo.transform.localScale = Vector3.one * 3.2f;
            glow = halo.AddComponent<SpriteRenderer>();
            glow.sprite = Resources.Load<Sprite>("Sprites/prop_glow");
            glow.sharedMaterial = OneShotAssets.SpriteMaterial;
            glow.color = new Color(1f, 0.92f, 0.7f, 0.55f);
            glow.sortingOrder = 17;
            GameObject lightGo = new GameObject("companion light");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.localPosition = new Vector3(0f, 1.1f, -0.6f);
            lamp = lightGo.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = new Color(1f, 0.9f, 0.68f);
            lamp.range = 5f;
            lamp.intensity = 1.8f;
            lamp.shadows = LightShadows.None;
            transform.position = new Vector3(meetX, 0f, 0.35f);
            List<float> stones = new List<float>();
            // Hurdles are obstacles whose x lies strictly between the meet mark and five units
            // past the wave mark and whose y is below 1, sorted by x.
            foreach (Obstacle2D ob in FindObjectsByType<Obstacle2D>(FindObjectsInactive.Exclude))
                if (ob.transform.position.x > meetX && ob.transform.position.x < waveX + 5f && ob.transform.position.y < 1f) stones.Add(ob.transform.position.x);
            stones.Sort();
            hurdles = stones.ToArray();
        }

        private void Update()
        {
            // The sheet must hold at least 46 frames, since the wave uses frames 44 and 45. Before
            // Init the player is null and nothing happens.
            if (player == null || frames.Length < 46) return;
            float dt = Time.deltaTime;
            t += dt;
            float px = player.position.x, x = transform.position.x;
            glow.color = new Color(1f, 0.92f, 0.7f, 0.45f + 0.12f * Mathf.Sin(Time.time * 2.3f));
            switch (state)
            {
                case State.Waiting:
                    Frame((int)(t * 1.5f) % 2);
                    // Starts walking once the player is within 24 units before the meet mark.
                    if (px > meetX - 24f) state = State.Walking;
                    break;
                case State.Walking:
                    x += 1.4f * dt;
                    Run(1.4f);
                    // Walks at 1.4 units per second until the player comes within 1.3 units of him
                    // from behind, or passes him.
                    if (px >= x - 1.3f) { state = State.Meeting; t = 0f; Met = true; }
                    break;
                case State.Meeting:
                    // Faces back toward the player on frame 43 for 1.9 seconds, then turns forward
                    // and starts running at 2.1 seconds.
                    sr.flipX = t < 1.9f;
                    Frame(t < 1.9f ? 43 : 0);
                    if (t > 2.1f) { state = State.Running; t = 0f; }
                    break;
                case State.Running:
                    phase += dt;
                    // The target sways around the player by two sines, up to 2.5 units either
                    // side. Phase advances here and again inside Run, so the sway quickens with
                    // speed.
                    float want = px + Mathf.Sin(phase * 0.55f) * 1.9f + Mathf.Sin(phase * 1.37f + 1f) * 0.6f;
                    // Never moves slower than 2 units per second, and otherwise moves 1.5 faster
                    // than the player, so he can catch up.
                    x = Mathf.MoveTowards(x, want, Mathf.Max(2f, Mathf.Abs(body.linearVelocity.x) + 1.5f) * dt);
                    Run(Mathf.Abs(body.linearVelocity.x));
                    MaybeJump(x);
                    if (px > slowX) { state = State.Slowing; t = 0f; }
                    break;
                case State.Slowing:
                    float prog = Mathf.InverseLerp(slowX, waveX, px);
                    // Trails farther behind as the player nears the wave mark: halfway from slow
                    // to wave he aims 1.7 units behind, plus a 0.3 sway.
                    float goal = px - Mathf.Lerp(0.8f, 2.6f, prog) + Mathf.Sin(t * 1.3f) * 0.3f;
                    x = Mathf.MoveTowards(x, goal, Mathf.Max(2f, Mathf.Abs(body.linearVelocity.x) + 1f) * dt);
                    Run(Mathf.Abs(body.linearVelocity.x));
                    MaybeJump(x);
                    if (px >= waveX) { state = State.Waving; t = 0f; stoppedAt = Time.time; }
                    break;
                case State.Waving:
                    sr.flipX = false;
                    // Waves on frames 44 and 45 three times a second for 1.1 seconds, then fades
                    // over the next 1.3 seconds.
                    Frame(t < 1.1f ? 44 + (int)(t * 3f) % 2 : 0);
                    float u = Mathf.Clamp01((t - 1.1f) / 1.3f);
                    Color c = sr.color;
                    c.a = 1f - u;
                    sr.color = c;
                    glow.color = new Color(1f, 0.92f, 0.7f, (1f - u) * 0.55f);
                    glow.transform.localScale = Vector3.one * Mathf.Lerp(3.2f, 1.2f, u);
                    if (lamp != null) lamp.intensity = 1.8f * (1f - u);
                    // motes is nonzero after the first call, so the burst spawns only once.
                    if (u > 0f && motes == 0) Motes();
                    // Gone is reached 2.4 seconds after the stop.
                    if (u >= 1f) { state = State.Gone; GoneAt = Time.time; }
                    break;
                case State.Gone:
                    break;
            }
            if (jumpT >= 0f)
            {
                jumpT += dt;
                // Half-sine arc over 0.6 seconds that peaks at 1.7 units; while airborne in the
                // running states, frame 8 overrides the run frame.
                y = Mathf.Sin(Mathf.Clamp01(jumpT / 0.6f) * Mathf.PI) * 1.7f;
                if (jumpT > 0.6f) { jumpT = -1f; y = 0f; }
                if (state == State.Running || state == State.Slowing) Frame(8);
            }
            // Height comes only from the jump, so the companion stays at y 0 otherwise.
            transform.position = new Vector3(x, y, 0.35f);
        }

        private void Motes()
        {
            Sprite dot = Resources.Load<Sprite>("Sprites/prop_glow_dot");
            for (int i = 0; i < 9; i++)
            {
                GameObject m = new GameObject("companion light");
                m.transform.position = transform.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.3f, 1.8f), -0.05f);
                SpriteRenderer r = m.AddComponent<SpriteRenderer>();
                r.sprite = dot;
                r.sharedMaterial = OneShotAssets.SpriteMaterial;
                r.color = new Color(1f, 0.93f, 0.7f, 0.9f);
                r.sortingOrder = 20;
                // Each mote rises 0.35 to 0.7 units per second and lives 3 to 5 seconds.
                StartCoroutine(Drift(m.transform, r, new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(0.35f, 0.7f), 0f), Random.Range(3f, 5f)));
                motes++;
            }
        }

        private static System.Collections.IEnumerator Drift(Transform m, SpriteRenderer r, Vector3 v, float life)
        {
            Vector3 start = m.position;
            float phase = Random.value * 6f, t = 0f;
            while (t < life)
            {
                m.position = start + v * t + new Vector3(Mathf.Sin((t + phase) * 2.2f) * 0.15f, 0f, 0f);
                // Alpha falls linearly to 0 at the end of the mote's life, when the mote is
                // destroyed.
                r.color = new Color(1f, 0.93f, 0.7f, 0.9f * (1f - t / life));
                yield return null;
                t += Time.deltaTime;
            }
            Destroy(m.gameObject);
        }

        private void MaybeJump(float x)
        {
            if (jumpT >= 0f) return;
            // Jumps when a hurdle lies 0.6 to 1.4 units ahead. Otherwise, while a nearby player
            // rises faster than 4 units per second, there is a 2 percent chance per frame.
            foreach (float s in hurdles) if (s - x > 0.6f && s - x < 1.4f) { jumpT = 0f; return; }
            if (body.linearVelocity.y > 4f && Mathf.Abs(player.position.x - x) < 2.5f && Random.value < 0.02f) jumpT = 0f;
        }

        private void Run(float speed)
        {
            sr.flipX = false;
            phase += Time.deltaTime * speed * 0.2f;
            // Below a speed of 0.3 it shows standing frame 0; otherwise it cycles frames 2 to 7 at
            // 5 + 1.9 × speed frames per second, which gives 14.5 at speed 5.
            Frame(speed < 0.3f ? 0 : 2 + (int)(Time.time * (5f + speed * 1.9f)) % 6);
        }

        /// <summary>
        /// Clamps the index, so a bad index shows the nearest frame instead of throwing.
        /// </summary>
        private void Frame(int i) { sr.sprite = frames[Mathf.Clamp(i, 0, frames.Length - 1)]; }
    }
}
