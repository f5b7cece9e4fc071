/*
 * Tests for the example scene's interactive props. Each test first calls SceneAfterOpening, which
 * fills the shared director and her fields, then builds props from trigger or solid boxes with a
 * tinted art child. It drives her with the keyboard and steps time with Engine.Frame, Seconds and
 * Until, checking positions, colours, physics state, sound counts and the director's hint and
 * flock. Props get their settings either from name–value pairs passed to Add, or from Configure
 * after AddComponent; several tests check that both routes behave the same, and that the Configure
 * route keeps the visual's own scale or colour.
 */
using System.Linq;
using GiftForPlayerOne.OneShot;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

namespace GiftForPlayerOne.Tests
{
    public sealed class OneShotPropTests : SceneTest
    {
        /// <summary>
        /// Both fields stay null until SceneAfterOpening runs, so every test calls it before
        /// touching the director or her body.
        /// </summary>
        private OneShotDirector director;
        private PlayerMotor2D her;

        // The example's scene past its opening: she stands at x 0 in kindergarten, where the run
        // waits for her keys.
        private void SceneAfterOpening()
        {
            director = OneShotScene();
            her = Her();
            SkipOpening(director);
            // One stepped frame after skipping the opening, so each test starts from a scene that
            // has already run.
            Engine.Frame();
        }

        /// <summary>
        /// localEulerAngles.z runs 0 to 360, so DeltaAngle turns it into a signed lean: 350 becomes
        /// -10. Tests take Abs of it to get a lean's size whichever way it points.
        /// </summary>
        private static float Tilt(Transform t) => Mathf.DeltaAngle(0f, t.localEulerAngles.z);

        // A child that carries the prop's sprite, as the prefabs hold it.
        private static Transform Art(GameObject prop, Color color)
        {
            var art = new GameObject(prop.name + " Art");
            // Passing false keeps the child's local pose at zero, so the art sits on the prop's
            // origin and its localPosition reads as an offset from home.
            art.transform.SetParent(prop.transform, false);
            // The colour given here is the one the settle checks later compare against, after a
            // flare or a greying has changed it.
            art.AddComponent<SpriteRenderer>().color = color;
            return art.transform;
        }

        // ---- O21 playground rides ----

        [Theory]
        [InlineData(Playable2D.Kind.Swing, 2.4f, 5f, 9f)]
        [InlineData(Playable2D.Kind.Slide, 3.9f, -6f, 1.5f)]
        [InlineData(Playable2D.Kind.Trampoline, 5.8f, 3f, 11f)]
        [InlineData(Playable2D.Kind.Seesaw, 1.79f, 3.5f, 12f)]
        [InlineData(Playable2D.Kind.SpringRider, 2.4f, 3f, 7f)]
        public void O21_PlaygroundRides(Playable2D.Kind kind, float highest, float vx, float vy)
        {
            // highest is the top height she reaches while seated, to one decimal; vx and vy are
            // her exact velocity on release.
            SceneAfterOpening();
            GameObject piece = Box("Ride", Vector2.zero, new Vector2(4f, 3f), true);
            var seat = new GameObject("Seat").transform;
            seat.SetParent(piece.transform, false);
            // The seat is 1.5 above the piece's centre, in the piece's local space.
            seat.localPosition = new Vector3(0f, 1.5f, 0f);
            Transform pivot = Art(piece, Color.white);
            var ride = piece.Add<Playable2D>("kind", kind, "seat", seat, "pivot", pivot,
                "ladderTop", new Vector3(1f, 3f, 0f), "slideEnd", new Vector3(-4f, 0f, 0f));
            // 0.3 s lets the piece notice her inside its trigger and post the two-line hint, in
            // Chinese then English.
            Seconds(0.3f);
            Assert.True(ride.PlayerNear);
            Assert.Equal("按跳跃键来交互\nPress Jump to interact", director.Story.CurrentHint);

            // Jump inside takes her: the body stops simulating and the piece places her.
            Press(Key.Space);
            Release(Key.Space);
            Assert.True(ride.Riding);
            Assert.Equal(1, ride.Rides);
            // While riding she is out of physics; the piece moves her instead, and release turns
            // simulation back on.
            Assert.False(her.Body.simulated);
            Assert.Null(director.Story.CurrentHint);
            float top = 0f;
            // Up to 600 frames; the loop ends early as soon as the ride lets her go.
            for (int i = 0; i < 600 && ride.Riding; i++)
            {
                // The swing lets go when she steers after a moment on the seat.
                if (i == 60) keyboard.SetKey(Key.D, kind == Playable2D.Kind.Swing);
                Engine.Frame();
                // Height is sampled only while seated, so the launch after release never counts
                // toward top.
                if (ride.Riding) top = Mathf.Max(top, her.transform.position.y);
            }
            Assert.False(ride.Riding);
            Assert.Equal(highest, top, 1);
            Assert.True(her.Body.simulated);
            Assert.Equal(new Vector2(vx, vy), her.Body.linearVelocity);
        }

        [Fact]
        public void PlayableConfiguredInCodeSwaysAndSwellsFromItsOwnPose()
        {
            SceneAfterOpening();
            GameObject piece = Box("Swing", new Vector2(-6f, 0f), new Vector2(4f, 3f), true);
            Transform pivot = Art(piece, Color.white), part = Art(piece, Color.white);
            part.localScale = new Vector3(2f, 2f, 1f);
            // The same pivot is passed for both seat and pivot, with zero ladder and slide points,
            // and part as the piece to swell.
            piece.AddComponent<Playable2D>().Configure(Playable2D.Kind.Swing, pivot, pivot, Vector3.zero, Vector3.zero, null, part);
            Seconds(0.5f);
            // With no rider the swing still sways: after 0.5 s its lean sits between 0.5 and 6
            // degrees, either way.
            Assert.InRange(Mathf.Abs(Tilt(pivot)), 0.5f, 6f);
            // The swell starts from part's own 2x2 scale, so after half a second it has not been
            // reset to one.
            Assert.Equal(new Vector3(2f, 2f, 1f), part.localScale);
        }

        // ---- O22 touch props ----

        [Fact]
        public void O22_TouchProps()
        {
            SceneAfterOpening();
            Color tint = new Color(0.5f, 0.6f, 0.7f, 1f);
            Transform Prop(string name, float x, Touchable2D.Reaction reaction, params object[] fields)
            {
                // Each touch prop is a 0.6 by 2 trigger centred at height 1, with a tinted art
                // child as its visual; the extra fields are appended to the reaction and visual
                // pairs.
                GameObject go = Box(name, new Vector2(x, 1f), new Vector2(0.6f, 2f), true);
                Transform art = Art(go, tint);
                go.Add<Touchable2D>(new object[] { "reaction", reaction, "visual", art }.Concat(fields).ToArray());
                return art;
            }
            Sprite bird = Resources.Load<Sprite>("Sprites/prop_bird_1");
            Transform wobble = Prop("Coin", 2f, Touchable2D.Reaction.Wobble, "sound", "boing");
            Transform hop = Prop("Frog", 4f, Touchable2D.Reaction.Hop);
            Transform paper = Prop("Paper", 6f, Touchable2D.Reaction.FlyAway, "becomeSprite", bird);
            Transform flare = Prop("Lamp", 8f, Touchable2D.Reaction.Flare);
            // appearDistance 6 keeps the flower at x 16 hidden until she is within 6 units of it,
            // that is, past x 10.
            Transform appear = Prop("Flower", 16f, Touchable2D.Reaction.Appear, "appearDistance", 6f);
            // A root prop with no visual of its own hops itself.
            Transform toad = Box("Toad", new Vector2(5f, 1f), new Vector2(0.6f, 2f), true).Add<Touchable2D>("reaction", Touchable2D.Reaction.Hop).transform;
            // One configured in code after AddComponent hops its visual from the visual's own place.
            Transform leap = Art(Box("Frog 2", new Vector2(3f, 1f), new Vector2(0.6f, 2f), true), tint);
            // Configure here gets only the reaction and the visual; the later check expects the
            // hop to start from the visual's own place.
            leap.parent.gameObject.AddComponent<Touchable2D>().Configure(Touchable2D.Reaction.Hop, leap);
            // An Appear prop starts at zero scale and stays there until she is near.
            Assert.Equal(Vector3.zero, appear.localScale);

            float tilt = 0f, hopHigh = 0f, glow = 0f;
            keyboard.SetKey(Key.D, true);
            // She runs right until her body reaches x 9.5, or 600 frames pass, touching each prop
            // on the way. Peak tilt, hop height and the lamp's red channel are recorded every
            // frame.
            for (int i = 0; i < 600 && her.Body.position.x < 9.5f; i++)
            {
                Engine.Frame();
                tilt = Mathf.Max(tilt, Mathf.Abs(Tilt(wobble)));
                hopHigh = Mathf.Max(hopHigh, hop.localPosition.y);
                glow = Mathf.Max(glow, flare.GetComponent<SpriteRenderer>().color.r);
            }
            keyboard.SetKey(Key.D, false);
            Assert.True(tilt > 5f);
            Assert.True(hopHigh > 0.5f);
            // A red above 1.2 shows the flare pushes colour past its tint of 0.5 while lit.
            Assert.True(glow > 1.2f);
            // Only the coin was given a sound, and touching it once plays it once.
            Assert.Equal(1, Played("boing"));
            // The paper became a bird and joined the flock, and the flock keeps it.
            Assert.False(paper.gameObject.activeSelf);
            // The paper's renderer now holds the loaded bird sprite, although the paper object
            // itself is inactive.
            Assert.Equal(bird, paper.GetComponent<SpriteRenderer>().sprite);
            Seconds(0.5f);
            Assert.Equal(1, director.Flock.Count);
            // Not yet within 6 units of the flower; then it pops in to its own scale.
            Assert.Equal(Vector3.zero, appear.localScale);
            Press(Key.D);
            // Past x 10.2 she is 5.8 away, inside the distance; 3.5 s then lets it pop in fully.
            Until(() => her.Body.position.x > 10.2f);
            keyboard.SetKey(Key.D, false);
            Seconds(3.5f);
            Assert.Equal(Vector3.one, appear.localScale);
            // Each settles: the coin upright, the frog hopped away from her, the lamp its colour.
            Assert.Equal(0f, Tilt(wobble), 3);
            // The frog's art hops 2.5 in +x, away from her as she came from the left. The root
            // toad moves the same 2.5, from 5 to 7.5, and the code-configured frog's art moves 2.5
            // from its own zero.
            Assert.Equal(2.5f, hop.localPosition.x, 1);
            Assert.Equal(7.5f, toad.position.x, 1);
            Assert.Equal(2.5f, leap.localPosition.x, 1);
            // The lamp returns exactly to the tint it had before the flare.
            Assert.Equal(tint, flare.GetComponent<SpriteRenderer>().color);
        }

        // ---- O23 assembly ----

        [Fact]
        public void O23_Assembly()
        {
            SceneAfterOpening();
            var shape = new GameObject("Shape");
            // The pieces sit at local x -1, 0 and 1 under a parent at x 12.
            shape.transform.position = new Vector3(12f, 2f, 0f);
            SpriteRenderer[] pieces = new SpriteRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                Transform part = Art(shape, Color.white);
                part.localPosition = new Vector3(i - 1f, 0f, 0f);
                pieces[i] = part.GetComponent<SpriteRenderer>();
            }
            // With reach 9, the parts gather once she is within 9 of x 12, so the test walks her
            // past x 3.5, which is 8.5 away.
            var assemble = shape.Add<Assemble2D>("reach", 9f, "seconds", 0.8f);
            Seconds(0.5f);
            // Scattered above home, faint, until she comes near.
            Assert.All(pieces, p => Assert.True(p.transform.localPosition.y > 0.8f));
            // Waiting pieces float above home at a quarter alpha.
            Assert.All(pieces, p => Assert.Equal(0.25f, p.color.a, 3));
            Assert.False(assemble.Assembled);

            keyboard.SetKey(Key.D, true);
            Until(() => her.Body.position.x > 3.5f);
            keyboard.SetKey(Key.D, false);
            Seconds(1f);
            Assert.True(assemble.Assembled);
            for (int i = 0; i < 3; i++)
            {
                // Once assembled, each piece is back exactly at its local home and fully opaque,
                // and the whoosh and the sparkle each play once.
                Assert.Equal(new Vector3(i - 1f, 0f, 0f), pieces[i].transform.localPosition);
                Assert.Equal(1f, pieces[i].color.a, 3);
            }
            Assert.Equal(1, Played("whoosh"));
            Assert.Equal(1, Played("sparkle"));
        }

        // ---- O24 bounce pad ----

        [Fact]
        public void O24_BouncePad()
        {
            SceneAfterOpening();
            // A solid pad whose top face is at y 0.5; Put drops her onto it from above.
            GameObject pad = Box("Pad", new Vector2(4f, 0.25f), new Vector2(2f, 0.5f));
            Transform art = Art(pad, Color.white);
            var bouncer = pad.Add<Bouncer2D>("bounce", 13f, "visual", art);
            Put(4f, 3f);
            float fastest = 0f, squashed = 1f;
            for (int i = 0; i < 90; i++)
            {
                Engine.Frame();
                fastest = Mathf.Max(fastest, her.Body.linearVelocity.y);
                squashed = Mathf.Min(squashed, art.localScale.y);
            }
            Assert.Equal(1, bouncer.Bounces);
            // One bounce sets her upward speed near the 13 given; the range allows 0.4 of loss
            // within the frame.
            Assert.InRange(fastest, 12.6f, 13f);
            // The art squashes below 95% of its height on impact.
            Assert.True(squashed < 0.95f);
            Assert.Equal(1, Played("boing"));

            // Configured in code after AddComponent, a pad keeps its visual's own scale.
            Transform view = Art(Box("Pad 2", new Vector2(-6f, 0.25f), new Vector2(2f, 0.5f)), Color.white);
            view.localScale = new Vector3(2f, 0.5f, 1f);
            // Configured after AddComponent, the pad must leave the visual's 2 by 0.5 scale as it
            // was after a frame.
            view.parent.gameObject.AddComponent<Bouncer2D>().Configure(13f, view);
            Engine.Frame();
            Assert.Equal(new Vector3(2f, 0.5f, 1f), view.localScale);
        }

        // ---- O25 glider and lifter ----

        [Fact]
        public void O25_GliderAndLifter()
        {
            SceneAfterOpening();
            var glider = Box("Glider", new Vector2(2f, 1f), new Vector2(1f, 2f), true).Add<Glider2D>("seconds", 2f);
            keyboard.SetKey(Key.D, true);
            // The glider picks her up when she runs into its trigger at x 2 with D held.
            Until(() => glider.Used);
            float low = 9f, peak = 0f;
            for (int i = 0; i < 110; i++)
            {
                Engine.Frame();
                // Carried: the canopy rides above her (placed before the step moves her), she keeps
                // forward and never falls faster than sink.
                Assert.True(Vector2.Distance(her.Body.position + new Vector2(0.2f, 1.4f), glider.transform.position) < 0.15f);
                Assert.True(her.Body.linearVelocity.x >= 5.5f);
                // The first 40 frames are left out as the lift phase; after them her lowest
                // vertical speed must sit between -1.6 and -0.9.
                if (i > 40) low = Mathf.Min(low, her.Body.linearVelocity.y);
                peak = Mathf.Max(peak, her.Body.position.y);
            }
            Assert.True(peak > 2.5f);
            Assert.InRange(low, -1.6f, -0.9f);
            // Let go: it drifts off and is gone.
            Vector3 left = glider.transform.position;
            Seconds(1f);
            // Released, the glider rises over a unit in a second, and by 4.5 s it is deactivated.
            Assert.True(glider.transform.position.y > left.y + 1f);
            Seconds(3.5f);
            Assert.False(glider.gameObject.activeSelf);

            Until(() => her.IsGrounded);
            float x = her.Body.position.x;
            // The lifter is placed 2 ahead of where she landed, with a 1 s carry.
            var lifter = Box("Lifter", new Vector2(x + 2f, 1f), new Vector2(1f, 2f), true).Add<Lifter2D>("seconds", 1f);
            Until(() => lifter.Carrying);
            float y = her.Body.position.y;
            Seconds(0.5f);
            // In 0.5 s of carry she rises between 2 and 2.3, the upper bound being 4.6 units a
            // second times half a second.
            Assert.InRange(her.Body.position.y - y, 2f, 4.6f * 0.5f);
            // While carrying, the lifter stays 0.6 above her body.
            Assert.True(Mathf.Abs(her.Body.position.y + 0.6f - lifter.transform.position.y) < 0.1f);
            Seconds(0.6f);
            // At 1.1 s the 1 s carry is over; the sound counts once, and 3.2 s later the lifter
            // has gone inactive.
            Assert.False(lifter.Carrying);
            Assert.Equal(1, Played("lift"));
            Seconds(3.2f);
            Assert.False(lifter.gameObject.activeSelf);
        }

        // ---- O26 lift platform ----

        [Fact]
        public void O26_LiftPlatform()
        {
            SceneAfterOpening();
            var pingPong = Box("PingPong", new Vector2(-10f, 0.25f), new Vector2(2f, 0.5f))
                .Add<LiftPlatform2D>("rise", 2f, "period", 2f);
            var lift = Box("Elevator", new Vector2(3f, 0.25f), new Vector2(2f, 0.5f))
                .Add<LiftPlatform2D>("mode", LiftPlatform2D.Mode.Elevator, "rise", 3f, "period", 4f);
            // She lands on the elevator from above, which is what starts a ride.
            Put(3f, 2.5f);
            float low = 9f, high = -9f;
            // At most 60 frames to wait for the ride, while the ping-pong's extent is tracked.
            for (int i = 0; i < 60 && lift.Rides == 0; i++)
            {
                Engine.Frame();
                low = Mathf.Min(low, pingPong.transform.position.y);
                high = Mathf.Max(high, pingPong.transform.position.y);
            }
            // Stood on from the top, the elevator takes the run and lifts her.
            Assert.Equal(1, lift.Rides);
            Assert.Equal(lift, her.AutoRunOwner);
            // The elevator takes the run: it becomes her AutoRunOwner and sets the weight to 0
            // until it gives them back.
            Assert.Equal(0f, her.AutoRunWeight);
            float herTop = 0f;
            for (int i = 0; i < 150 && her.AutoRunOwner != null; i++)
            {
                Engine.Frame();
                herTop = Mathf.Max(herTop, her.Body.position.y);
                low = Mathf.Min(low, pingPong.transform.position.y);
                high = Mathf.Max(high, pingPong.transform.position.y);
            }
            // At the top it gives the run back.
            Assert.Null(her.AutoRunOwner);
            Assert.Equal(1f, her.AutoRunWeight);
            // The elevator tops out at 0.25 + 3 = 3.25. Its top face is then 3.5, and her body
            // peaks 0.8 above that.
            Assert.Equal(3.25f, lift.transform.position.y, 2);
            Assert.Equal(3.5f + 0.8f, herTop, 1);
            // The ping-pong went its whole way, rider or not.
            Assert.Equal(0.25f, low, 2);
            Assert.Equal(2.25f, high, 2);
            // It waits, then comes back down.
            Seconds(2f);
            // After its 2 s wait at the top it is still up; within the next 5 s it is back at
            // 0.25.
            Assert.Equal(3.25f, lift.transform.position.y, 2);
            Seconds(5f);
            Assert.Equal(0.25f, lift.transform.position.y, 2);
        }

        // ---- O27 rope swing ----

        [Fact]
        public void O27_RopeSwing()
        {
            SceneAfterOpening();
            var pivot = new GameObject("Rope Pivot").transform;
            pivot.position = new Vector3(2f, 4.5f, 0f);
            // The rope's trigger is under a pivot at (2, 4.5), with a rope 3 long.
            var rope = Box("Rope", new Vector2(2f, 1f), new Vector2(1f, 2f), true).Add<SwingRope2D>("pivot", pivot, "length", 3f);
            keyboard.SetKey(Key.D, true);
            Until(() => rope.Swings == 1);
            keyboard.SetKey(Key.D, false);
            Assert.False(her.Body.simulated);
            // She hangs from the rope's end as it goes from -35 to 55 degrees.
            Vector2 start = new Vector2(2f - 3f * Mathf.Sin(35f * Mathf.Deg2Rad), 4.3f - 3f * Mathf.Cos(35f * Mathf.Deg2Rad));
            Assert.True(Vector2.Distance(start, her.Body.position) < 0.05f);
            // She stays out of physics until the rope throws her at 55 degrees, with an exact
            // velocity of (6.5, 12).
            Until(() => her.Body.simulated, 2f);
            Vector2 end = new Vector2(2f + 3f * Mathf.Sin(55f * Mathf.Deg2Rad), 4.3f - 3f * Mathf.Cos(55f * Mathf.Deg2Rad));
            Assert.True(Vector2.Distance(end, her.Body.position) < 0.05f);
            Assert.Equal(new Vector2(6.5f, 12f), her.Body.linearVelocity);
            Assert.Equal(1, Played("whoosh"));
        }

        // ---- O28 singing steps ----

        [Fact]
        public void O28_SingingSteps()
        {
            SceneAfterOpening();
            GameObject step = Box("Step", new Vector2(3f, 0.25f), new Vector2(2f, 0.5f));
            var lamp = new GameObject("Lamp").AddComponent<Light>();
            lamp.transform.SetParent(step.transform, false);
            Color own = new Color(1f, 0.5f, 0.2f, 1f);
            SpriteRenderer flower = Art(step, own).GetComponent<SpriteRenderer>();
            // Note 7 and birthBird ask for a pitched chime and a flock bird when she lands on it.
            var light = step.Add<StepLight2D>("lamp", lamp, "intensity", 2.2f, "note", 7,
                "bloom", new[] { flower }, "birthBird", true);
            Assert.False(lamp.enabled);
            // Before it is lit, the lamp is off and the flower is greyed away from its own colour.
            Assert.NotEqual(own, flower.color);

            Put(3f, 2.5f);
            Until(() => light.Lit, 2f);
            Seconds(1f);
            Assert.True(lamp.enabled);
            Assert.Equal(2.2f, lamp.intensity, 3);
            Assert.Equal(own, flower.color);
            // Note 7: the third chime, an octave up from half pitch.
            var chime = director.Rabbit.GetComponent<AudioSource>().OneShots.Single(s => s.clip.name == "chime_2");
            // Note 7 plays chime_2 at pitch 1.25.
            Assert.Equal(1.25f, chime.pitch, 3);
            // The bird it brings stays in the flock (slip: a bird joined past the director's count was sent away).
            Assert.Equal(1, director.Flock.Count);

            // Configured in code after AddComponent, a step greys its sprites and lights them back.
            GameObject second = Box("Step 2", new Vector2(-3f, 0.25f), new Vector2(2f, 0.5f));
            SpriteRenderer petal = Art(second, own).GetComponent<SpriteRenderer>();
            // A null lamp with note 0: only the petal greys and lights back, within 1.5 s of
            // landing.
            second.AddComponent<StepLight2D>().Configure(null, 2.2f, 0, new[] { petal }, false);
            Assert.NotEqual(own, petal.color);
            Put(-3f, 2.5f);
            Seconds(1.5f);
            Assert.Equal(own, petal.color);
        }

        // ---- O29 idle motion ----

        [Fact]
        public void O29_IdleMotion()
        {
            SceneAfterOpening();
            // Each thing floats at y 5, so bird and garden offsets are measured from (x, 5).
            GameObject Thing(string name, float x)
            {
                var go = new GameObject(name);
                go.transform.position = new Vector3(x, 5f, 0f);
                return go;
            }
            var spinner = Thing("Pinwheel", 0f).Add<Spinner>("spinDegreesPerSecond", 90f).transform;
            var card = Thing("Card", 0f).Add<Spinner>("flipLikeCard", true, "breathe", 0.1f).transform;
            var bird = Thing("Bird", 5f).Add<BirdFloat2D>().transform;
            var garden = Thing("Garden", 6f).Add<FloatingGarden2D>().transform;
            var stair = Thing("Stair", 7f).Add<SpiralStair2D>().transform;
            GameObject bridge = Thing("Bridge", 8f);
            Color glow = new Color(0.5f, 0.5f, 0.5f, 1f);
            bridge.AddComponent<SpriteRenderer>().color = glow;
            var bulb = new GameObject("Bulb").AddComponent<Light>();
            bulb.transform.SetParent(bridge.transform, false);
            bridge.Add<LightBridge2D>();

            // Running extremes over 600 frames, one for each motion under test.
            float minX = 9f, maxX = -9f, minY = 9f, maxY = -9f, lo = 9f, hi = 0f, cardMin = 9f, cardMax = -9f, gLo = 9f, gHi = -9f, tilt = 0f;
            Engine.Frame();
            // The stair's starting angle is taken after one frame, so the 60-frame check measures
            // only its turning: 15 degrees in that time.
            float stair0 = Tilt(stair);
            for (int i = 0; i < 600; i++)
            {
                Engine.Frame();
                Vector3 b = bird.localPosition - new Vector3(5f, 5f, 0f);
                minX = Mathf.Min(minX, b.x); maxX = Mathf.Max(maxX, b.x);
                minY = Mathf.Min(minY, b.y); maxY = Mathf.Max(maxY, b.y);
                gLo = Mathf.Min(gLo, garden.localPosition.y); gHi = Mathf.Max(gHi, garden.localPosition.y);
                tilt = Mathf.Max(tilt, Mathf.Abs(Tilt(garden)));
                cardMin = Mathf.Min(cardMin, card.localScale.x); cardMax = Mathf.Max(cardMax, card.localScale.y);
                lo = Mathf.Min(lo, bulb.intensity); hi = Mathf.Max(hi, bulb.intensity);
                // Every frame, the bridge's colour equals its 0.5 grey times the bulb's current
                // intensity.
                Assert.Equal(new Color(0.5f * bulb.intensity, 0.5f * bulb.intensity, 0.5f * bulb.intensity, 1f), bridge.GetComponent<SpriteRenderer>().color);
                if (i == 59) Assert.Equal(15f, Mathf.DeltaAngle(stair0, Tilt(stair)), 1);
            }
            // The pinwheel's angle is its rate times the time (its phase is 0 at x 0).
            Assert.Equal(0f, Mathf.DeltaAngle(90f * Time.time, spinner.localEulerAngles.z), 1);
            // The bird drifts between 0.04 and 0.081 each way in x, and between 0.1 and 0.151 in
            // y.
            Assert.InRange(minX, -0.081f, -0.04f); Assert.InRange(maxX, 0.04f, 0.081f);
            Assert.InRange(minY, -0.151f, -0.1f); Assert.InRange(maxY, 0.1f, 0.151f);
            // The garden bobs about 0.15 to 0.21 either side of 5 and leans 1 to 2 degrees.
            Assert.InRange(gLo, 4.79f, 4.85f); Assert.InRange(gHi, 5.15f, 5.21f);
            Assert.InRange(tilt, 1f, 2.01f);
            // A card flip drives scale x below -0.5, while breathe 0.1 lifts scale y to at most
            // about 1.1.
            Assert.True(cardMin < -0.5f);
            Assert.InRange(cardMax, 1.05f, 1.101f);
            // The bulb pulses between about 0.65 and 1.15.
            Assert.InRange(lo, 0.6f, 0.7f); Assert.InRange(hi, 1.1f, 1.2f);
        }

        // ---- O30 sprite shadows ----

        [Fact]
        public void O30_SpriteShadows()
        {
            SceneAfterOpening();
            var sign = new GameObject("Sign");
            var sr = sign.AddComponent<SpriteRenderer>();
            // Adding the settings applies them to the sibling renderer at once, with no frame
            // stepped.
            sign.Add<SpriteShadowSettings>("castShadows", ShadowCastingMode.TwoSided, "receiveShadows", false);
            Assert.Equal(ShadowCastingMode.TwoSided, sr.shadowCastingMode);
            Assert.False(sr.receiveShadows);
        }

        // ---- rules ----

        [Fact]
        public void PlayableWantsHerCloseAndClearsItsHint()
        {
            SceneAfterOpening();
            // Her body stands 3.8 above the piece's origin: a press there starts no ride.
            var ride = Box("Tall Slide", new Vector2(0f, -3f), new Vector2(4f, 10f), true).Add<Playable2D>("kind", Playable2D.Kind.Slide);
            Seconds(0.3f);
            Assert.NotNull(director.Story.CurrentHint);
            Press(Key.Space);
            Release(Key.Space);
            Assert.False(ride.Riding);
            Assert.Equal(0, ride.Rides);
            keyboard.SetKey(Key.D, true);
            Until(() => !ride.PlayerNear);
            // One frame after she leaves the trigger, the hint is cleared.
            Engine.Frame();
            Assert.Null(director.Story.CurrentHint);
        }

        [Fact]
        public void TouchWithoutRepeatReactsOnce()
        {
            SceneAfterOpening();
            Transform once = Art(Box("Once", new Vector2(5f, 1f), new Vector2(0.6f, 2f), true), Color.white);
            // repeat false allows one reaction; the other prop uses the default, which the loop
            // shows reacts every time.
            once.parent.gameObject.Add<Touchable2D>("visual", once, "repeat", false);
            Transform again = Art(Box("Again", new Vector2(5f, 1f), new Vector2(0.6f, 2f), true), Color.white);
            again.parent.gameObject.Add<Touchable2D>("visual", again);
            for (int touch = 0; touch < 2; touch++)
            {
                // Each touch: the props come to her, stay past the 2 s wobble, and go.
                once.parent.position = again.parent.position = new Vector3(0f, 1f, 0f);
                float tiltOnce = 0f, tiltAgain = 0f;
                for (int i = 0; i < 150; i++)
                {
                    Engine.Frame();
                    tiltOnce = Mathf.Max(tiltOnce, Mathf.Abs(Tilt(once)));
                    tiltAgain = Mathf.Max(tiltAgain, Mathf.Abs(Tilt(again)));
                }
                once.parent.position = again.parent.position = new Vector3(5f, 1f, 0f);
                Seconds(0.2f);
                Assert.True(tiltAgain > 5f);
                // The repeating prop leans past 5 degrees on both passes; the one-shot prop only
                // on the first.
                Assert.Equal(touch == 0, tiltOnce > 5f);
            }
        }

        [Fact]
        public void FlyAwayWithoutBirdFliesOffAwayFromHer()
        {
            SceneAfterOpening();
            GameObject leaf = Box("Leaf", new Vector2(-2f, 1f), new Vector2(0.6f, 2f), true);
            Transform art = Art(leaf, Color.white);
            leaf.Add<Touchable2D>("reaction", Touchable2D.Reaction.FlyAway, "visual", art);
            keyboard.SetKey(Key.A, true);
            // Walking left into the leaf launches it, and its art climbing above 1.5 shows it has
            // left.
            Until(() => art.position.y > 1.5f);
            keyboard.SetKey(Key.A, false);
            Seconds(2.8f);
            // With no bird sprite it flies off away from her, to the left because she came from
            // the right, climbs, and fades. 4 s after launch it is inactive, and the flock gains
            // nothing.
            Assert.True(art.position.x < -4f);
            Assert.True(art.position.y > 9f);
            Assert.InRange(art.GetComponent<SpriteRenderer>().color.a, 0.05f, 0.8f);
            Seconds(1.2f);
            Assert.False(art.gameObject.activeSelf);
            Assert.Equal(0, director.Flock.Count);
        }

        [Fact]
        public void SideTouchesDoNotCountAndAStepSingsOnce()
        {
            SceneAfterOpening();
            var bouncer = Box("Pad", new Vector2(3f, 0.25f), new Vector2(2f, 0.5f)).Add<Bouncer2D>();
            var step = Box("Step", new Vector2(-3f, 0.25f), new Vector2(2f, 0.5f)).Add<StepLight2D>();
            keyboard.SetKey(Key.D, true);
            Seconds(1f);
            keyboard.SetKey(Key.D, false);
            // Walking into the pad's side is no bounce; it blocks her left of x 1.7.
            Assert.Equal(0, bouncer.Bounces);
            Assert.True(her.Body.position.x < 1.7f);
            keyboard.SetKey(Key.A, true);
            Seconds(1.5f);
            // Likewise the step's side neither lights it nor lets her pass.
            Assert.False(step.Lit);
            Assert.True(her.Body.position.x > -1.7f);
            // Up on top it lights and sings, once for all later landings.
            for (int jump = 0; jump < 2; jump++)
            {
                Press(Key.Space);
                Release(Key.Space);
                keyboard.SetKey(Key.A, false);
                Until(() => her.IsGrounded && her.Body.linearVelocity.y == 0f, 2f);
                // After the first landing A is held again so the second jump lands on the step
                // once more; after the second landing it is released.
                keyboard.SetKey(Key.A, jump == 0);
            }
            Assert.True(step.Lit);
            // Two landings on top, one chime: a lit step stays lit and silent.
            Assert.Equal(1, Played("chime_0"));
        }

        [Fact]
        public void RopeRestsAfterAThrow()
        {
            SceneAfterOpening();
            var pivot = new GameObject("Rope Pivot").transform;
            pivot.position = new Vector3(0f, 4.5f, 0f);
            var rope = Box("Rope", new Vector2(0f, 1f), new Vector2(1f, 2f), true).Add<SwingRope2D>("pivot", pivot, "seconds", 0.5f);
            // She already stands in the rope's trigger at x 0, so it catches her at once; wait
            // until it has thrown her and she is back in physics.
            Until(() => her.Body.simulated && rope.Swings == 1);
            // Back at the rope within 1.5 s of the throw: it lets her be.
            Put(5f);
            // Returning immediately is within 1.5 s of the throw, so it leaves her be for the
            // whole next second.
            Put(0f);
            Seconds(1f);
            Assert.Equal(1, rope.Swings);
            Put(5f);
            Seconds(0.6f);
            // About 1.6 s after the throw, past the rest time, a return swings her again.
            Put(0f);
            Engine.Frame();
            Assert.Equal(2, rope.Swings);
        }
    }
}
