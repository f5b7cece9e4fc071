/*
 * Keeps a set of sprite birds around a player transform. Init stores the player, its Rigidbody2D
 * and two wing frames. After that, Update reconciles the live-bird count with Target a step at a
 * time, and moves each bird. Each bird picks a motion mode at random intervals, derives a goal
 * point relative to the player, and is pulled there by SmoothDamp, whose velocity also drives
 * sprite flipping and flap rate. Join, CircleAll and ScatterAll add a bird, force circling, or
 * send every bird off; leaving birds rise, fade and are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    /// The flock of paper birds that trails the player: it follows with lag and a bob,
    /// circles, swoops past, skims low and drifts in the background. Scatter sends it
    /// up and away.
    public sealed class PaperFlock : MonoBehaviour
    {
        private Sprite[] frames;

        /// How many birds the flock aims to hold.
        public int Target { get; set; }
        /// <summary>
        /// When set, this raises the Circle chance and shortens Follow spells. It also enables Skim
        /// and turns on the lift-away and dip behaviour in Update.
        /// </summary>
        public bool Lively { get; set; }
        /// <summary>
        /// Birds marked leaving are excluded, so the count drops as soon as ScatterAll or a trim
        /// runs, before those birds fade out.
        /// </summary>
        public int Count { get { int n = 0; foreach (Bird b in birds) if (!b.leaving) n++; return n; } }

        private enum Mode { Follow, Swoop, Circle, Background, Leave, Skim }

        /// <summary>
        /// vel is the SmoothDamp velocity while flying and a literal velocity while leaving.
        /// modeTime counts seconds in the current mode until it passes nextChange. phase
        /// desynchronises bob, orbit angle and dips.
        /// </summary>
        private sealed class Bird
        {
            public Transform t;
            public SpriteRenderer sr;
            public Vector3 vel;
            public Vector3 offset;
            public Mode mode;
            public float modeTime;
            public float nextChange;
            public float phase;
            public float lag;
            public float flap;
            public bool leaving;
        }

        private readonly List<Bird> birds = new List<Bird>();
        private Transform player;
        private Rigidbody2D body;

        /// <summary>
        /// This must run before Join, since Spawn indexes frames. body may be null, in which case
        /// the flock treats the player as stationary.
        /// </summary>
        public void Init(Transform playerTransform)
        {
            player = playerTransform;
            body = player.GetComponent<Rigidbody2D>();
            frames = new[]
            {
                Resources.Load<Sprite>("Sprites/prop_bird_0"),
                Resources.Load<Sprite>("Sprites/prop_bird_1")
            };
        }

        /// <summary>
        /// Raising Target along with the immediate spawn keeps Update from seeing a shortfall and
        /// adding a second bird.
        /// </summary>
        public void Join(Vector3 from)
        {
            Target++;
            Spawn(from);
        }

        /// The flock circles the player for the given number of seconds.
        public void CircleAll(float seconds)
        {
            foreach (Bird b in birds)
            {
                if (b.leaving) continue;
                b.mode = Mode.Circle;
                // Birds start up to half an orbit apart. Each circles until modeTime passes
                // seconds: with seconds = 3, a bird starting at 1.0 circles for 2 s.
                b.modeTime = Random.Range(0f, 1.2f);
                b.nextChange = seconds;
            }
        }

        public void ScatterAll()
        {
            // Zeroing Target stops Update from spawning replacements.
            Target = 0;
            foreach (Bird b in birds)
            {
                b.leaving = true;
                b.mode = Mode.Leave;
                b.vel = new Vector3(Random.Range(-7f, 7f), Random.Range(5f, 10f), Random.Range(-1f, 3f));
            }
        }

        private void Spawn(Vector3? from = null)
        {
            if (frames[0] == null || player == null) return;
            GameObject go = new GameObject("Paper Bird (flock)");
            go.transform.SetParent(transform, false);
            // Top-up birds appear 6–10 units behind, 3–6 up and 3–6 deep, and drift in from the
            // background.
            Vector3 start = from ?? player.position + new Vector3(Random.Range(-10f, -6f), Random.Range(3f, 6f), Random.Range(3f, 6f));
            go.transform.position = start;
            go.transform.localScale = Vector3.one * Random.Range(0.9f, 1.25f);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = frames[0];
            sr.sharedMaterial = OneShotAssets.DepthLitSpriteMaterial;
            sr.sortingOrder = 18;
            birds.Add(new Bird
            {
                t = go.transform,
                sr = sr,
                phase = Random.value * 10f,
                lag = Random.Range(0.35f, 0.9f),
                offset = new Vector3(Random.Range(-3.2f, -0.8f), Random.Range(1.2f, 3f), Random.Range(-0.8f, 1.2f)),
                mode = from.HasValue ? Mode.Follow : Mode.Background,
                nextChange = Random.Range(4f, 9f)
            });
        }

        private void Update()
        {
            if (player == null) return;

            // Tops up or trims the flock gently toward Target.
            int present = 0;
            // At most one bird is spawned every 20 frames and one retired per frame, so Target
            // changes play out gradually.
            foreach (Bird b in birds) if (!b.leaving) present++;
            if (present < Target && Time.frameCount % 20 == 0) Spawn();
            if (present > Target)
            {
                // This retires the first non-leaving bird in list order, which is the oldest one
                // still present.
                foreach (Bird b in birds)
                {
                    if (b.leaving) continue;
                    b.leaving = true; b.mode = Mode.Leave;
                    b.vel = new Vector3(Random.Range(2f, 5f), Random.Range(3f, 6f), 2f);
                    break;
                }
            }

            float dt = Time.deltaTime;
            Vector2 v = body != null ? body.linearVelocity : Vector2.zero;
            // Facing is -1 only when moving left faster than 0.3 units/s; standing still counts as
            // facing right.
            float facing = v.x < -0.3f ? -1f : 1f;

            // The loop runs backwards so RemoveAt(i) does not shift birds still to be visited.
            for (int i = birds.Count - 1; i >= 0; i--)
            {
                Bird b = birds[i];
                b.modeTime += dt;
                Vector3 target = player.position;

                if (b.mode == Mode.Leave)
                {
                    // A bird at alpha 1 loses 0.4 alpha per second, so it is removed after 2.5 s.
                    b.vel += new Vector3(0f, 1.5f, 0f) * dt;
                    b.t.position += b.vel * dt;
                    Color c = b.sr.color;
                    c.a -= dt * 0.4f;
                    b.sr.color = c;
                    if (c.a <= 0f) { Destroy(b.t.gameObject); birds.RemoveAt(i); }
                    Flap(b, 2f);
                    continue;
                }

                if (b.modeTime > b.nextChange)
                {
                    b.modeTime = 0f;
                    float r = Random.value;
                    // With r uniform in [0,1), the normal split is Circle 18%, Swoop 24%,
                    // Background 10% and Follow 48%. When Lively, it is Circle 30%, Swoop 12%,
                    // Background 10%, Skim 16% and Follow 32%.
                    b.mode = r < (Lively ? 0.30f : 0.18f) ? Mode.Circle
                           : r < 0.42f ? Mode.Swoop
                           : r < 0.52f ? Mode.Background
                           : Lively && r < 0.68f ? Mode.Skim
                           : Mode.Follow;
                    // Circle lasts 2.4 s, exactly one orbit below. The other non-Follow modes last
                    // 1.6 s.
                    b.nextChange = b.mode == Mode.Follow ? Random.Range(Lively ? 2f : 4f, Lively ? 5f : 10f)
                        : b.mode == Mode.Circle ? 2.4f : 1.6f;
                }

                float bob = Mathf.Sin(Time.time * 2.1f + b.phase) * 0.35f;
                Vector3 goal;
                switch (b.mode)
                {
                    case Mode.Swoop:
                        // Over a 1.6 s swoop the goal runs from 4 to 8.8 units ahead.
                        goal = target + new Vector3(facing * (4f + b.modeTime * 3f), 1f + Mathf.Sin(b.modeTime * 3f), -0.5f);
                        break;
                    case Mode.Circle:
                        // One revolution takes 2.4 s, on an ellipse 1 unit above the player with
                        // radii 1.8 across, 1.4 up and 1.2 deep.
                        float ang = b.modeTime / 2.4f * Mathf.PI * 2f + b.phase;
                        goal = target + new Vector3(Mathf.Cos(ang) * 1.8f, 1f + Mathf.Sin(ang) * 1.4f, Mathf.Sin(ang) * 1.2f);
                        break;
                    case Mode.Skim:
                        // A low sweep just above the path.
                        goal = target + new Vector3(facing * (-3f + b.modeTime * 7f), -0.75f + b.modeTime * b.modeTime * 0.8f, -0.7f);
                        break;
                    case Mode.Background:
                        goal = target + new Vector3(facing * (b.modeTime * 3f - 3f), 3f + bob, 4.5f);
                        break;
                    default:
                        goal = target + new Vector3(b.offset.x * facing, b.offset.y + bob, b.offset.z);
                        break;
                }

                // Lively: birds near a rising player lift out of the way, and the odd
                // follower dips below the player.
                if (Lively && v.y > 3f && Mathf.Abs(b.t.position.x - target.x) < 4f) goal.y += 2.5f;
                // The sine has a period of about 9 s and stays above 0.93 for roughly 1.1 s of it,
                // so each follower dips briefly at its own phase.
                if (Lively && b.mode == Mode.Follow && Mathf.Sin(Time.time * 0.7f + b.phase) > 0.93f)
                    goal.y = target.y - 1.2f;

                // Follow birds use their own 0.35–0.9 s lag, so the flock trails unevenly. Speed
                // is capped at 22 units/s.
                Vector3 pos = Vector3.SmoothDamp(b.t.position, goal, ref b.vel,
                    b.mode == Mode.Follow ? b.lag : 0.35f, 22f, dt);
                b.t.position = pos;
                // The threshold keeps a hovering bird from flickering between directions.
                if (Mathf.Abs(b.vel.x) > 0.3f) b.sr.flipX = b.vel.x < 0f;
                // Far birds switch to the depth-lit material for their distance.
                b.sr.sharedMaterial = pos.z > 3.3f
                    ? OneShotAssets.ForDepth(OneShotAssets.DepthLitMaterial, pos.z)
                    : OneShotAssets.DepthLitSpriteMaterial;
                // Flap rate doubles at 3.33 units/s upward and above.
                Flap(b, 1f + Mathf.Clamp01(b.vel.y * 0.3f));
            }
        }

        /// <summary>
        /// At speed 1 and 60 fps, the frame swaps about every 8.6 frames.
        /// </summary>
        private void Flap(Bird b, float speed)
        {
            b.flap += Time.deltaTime * 7f * speed;
            b.sr.sprite = frames[(int)b.flap % 2];
        }
    }

    /// Tiny LINQ-free counter.
    internal static class FlockLinq
    {
        /// <summary>
        /// An empty list gives 0.
        /// </summary>
        public static int Count<T>(this List<T> list, System.Func<T, bool> pred)
        {
            int n = 0;
            foreach (T x in list) if (pred(x)) n++;
            return n;
        }
    }
}
