/*
 * Exercises the player's touch input, obstacles, speed zones, fall recovery, free-move, wrap and
 * span zones in a live scene. Each fact spawns her with Player(), lays out boxes and anchors, and
 * steps the engine by frames, by simulated seconds or Until a condition holds. It then asserts on
 * her body velocity, position, IsGrounded and the momentum controller's CurrentSpeed. Later
 * assertions in a fact rely on the state the earlier steps left, so reordering steps changes what
 * is measured. The expectations assume her settled run speed of 5 and a standing height 0.8 above
 * a surface's top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace GiftForPlayerOne.Tests
{
    public sealed class CoreZoneTests : SceneTest
    {
        // ---- C02 touch buttons ----

        [Fact]
        public void C02_TouchButtons()
        {
            // The router and momentum controller used below are components on the same object as
            // the motor.
            PlayerMotor2D motor = Player();
            var router = motor.GetComponent<PlayerInputRouter>();
            // The event system calls the buttons through the pointer interfaces.
            IPointerDownHandler left = new GameObject("Left").Add<MobileHoldButton>("input", router, "direction", -1f);
            IPointerDownHandler jump = new GameObject("Jump").Add<MobileHoldButton>("input", router, "jumpButton", true);
            var pointer = new PointerEventData();
            // Half a second lets her settle into the rightward auto-run, so the left hold below
            // has a positive velocity to reverse.
            Seconds(0.5f);

            left.OnPointerDown(pointer);
            Seconds(0.2f);
            // Within 0.2 s of holding left, her horizontal velocity is below zero.
            Assert.True(motor.Body.linearVelocity.x < 0f);
            ((IPointerUpHandler)left).OnPointerUp(pointer);
            Seconds(0.2f);
            // Once the hold is released, the auto-run makes the velocity positive again.
            Assert.True(motor.Body.linearVelocity.x > 0f);

            jump.OnPointerDown(pointer);
            Engine.Frames(3);
            // Three frames after the press she is already rising faster than 5.
            Assert.True(motor.Body.linearVelocity.y > 5f);
            ((IPointerUpHandler)jump).OnPointerUp(pointer);
            Seconds(1.5f);
            // 1.5 s is long enough to come back down and land.
            Assert.True(motor.IsGrounded);

            // With gameplay input off, the buttons do nothing.
            router.SetGameplayInputEnabled(false);
            left.OnPointerDown(pointer);
            jump.OnPointerDown(pointer);
            Seconds(0.3f);
            Assert.True(motor.IsGrounded);
            // She is still grounded and still moving right, so neither the jump press nor the left
            // press took effect.
            Assert.True(motor.Body.linearVelocity.x > 0f);
        }

        // ---- C04 obstacles ----

        [Fact]
        public void C04_Obstacles()
        {
            PlayerMotor2D motor = Player();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            // The crate spans x 3.5 to 4.5 with its top at 1. The table spans 18 to 22 with its
            // top at 2. The cart sits at 30 and is marked pushable.
            Box("Crate", new Vector2(4f, 0.5f), new Vector2(1f, 1f)).AddComponent<Obstacle2D>();
            Box("Table", new Vector2(20f, 1f), new Vector2(4f, 2f)).AddComponent<Obstacle2D>();
            Transform cart = Box("Cart", new Vector2(30f, 0.5f), new Vector2(1f, 1f)).Add<Obstacle2D>("pushable", true).transform;

            // A grounded side hit costs momentum, bounces her back, and she stays at the face.
            Seconds(0.5f);
            // slowest starts above any expected speed, and rebound starts at 0, so only a backward
            // velocity lowers it.
            float slowest = 9f, rebound = 0f;
            for (int i = 0; i < 60; i++)
            {
                Engine.Frame();
                slowest = Mathf.Min(slowest, momentum.CurrentSpeed);
                rebound = Mathf.Min(rebound, motor.Body.linearVelocity.x);
            }
            // The side hit takes 0.45 off her run of 5, so the lowest speed seen is 4.55.
            Assert.Equal(5f - 0.45f, slowest, 2);
            Assert.True(rebound < -0.3f);
            // She rests 0.4 left of the crate's face at 3.5.
            Assert.Equal(3.1f, motor.transform.position.x, 2);

            // Landing on top of a standable obstacle: she stands and runs on it.
            motor.transform.position = new Vector3(18.5f, 4f, 0f);
            slowest = 9f;
            for (int i = 0; i < 30; i++) { Engine.Frame(); slowest = Mathf.Min(slowest, momentum.CurrentSpeed); }
            Assert.True(motor.IsGrounded);
            // 2.8 is the table's top at 2 plus her 0.8 standing height.
            Assert.Equal(2.8f, motor.transform.position.y, 2);
            // Landing on top does not cost momentum, so the lowest speed stays at the run speed.
            Assert.Equal(5f, slowest, 2);

            // A pushable one moves ahead of her, and its own push carries it: while she keeps
            // contact (grounded, D held), a push of 7 takes it farther than a push of 0.
            keyboard.SetKey(Key.D, true);
            // Waiting until the cart has moved half a unit makes sure she is in contact before
            // anything is measured.
            Until(() => cart.position.x > 30.5f);
            // Travel sets the cart's pushMultiplier and runs 60 frames, checking each frame that
            // she is grounded and within 0.15 of the cart. It returns how far the cart moved.
            float Travel(float pushMultiplier)
            {
                cart.GetComponent<Obstacle2D>().Set("pushMultiplier", pushMultiplier);
                float from = cart.position.x;
                for (int i = 0; i < 60; i++)
                {
                    Engine.Frame();
                    Assert.True(motor.IsGrounded);
                    Assert.True(Physics2D.Distance(motor.GetComponent<Collider2D>(), cart.GetComponent<Collider2D>()).distance < 0.15f);
                }
                return cart.position.x - from;
            }
            // Travel(7) runs first, and Travel(0) continues from where the cart ended up. The push
            // of 7 must beat the push of 0 by more than 0.1.
            Assert.True(Travel(7f) > Travel(0f) + 0.1f);
            // Pushing the cart never takes control from her.
            Assert.True(motor.GetComponent<PlayerKnockdownController>().HasControl);
        }

        [Fact]
        public void SideHitInTheAirKnocksHerDownUnlessSheJumpedFromIt()
        {
            PlayerMotor2D motor = Player();
            var knockdown = motor.GetComponent<PlayerKnockdownController>();
            Box("Crate", new Vector2(4f, 0.5f), new Vector2(1f, 1f)).AddComponent<Obstacle2D>();
            // The wall spans x 11.5 to 12.5 and is 4 tall, too high to clear with a jump.
            Box("Wall", new Vector2(12f, 2f), new Vector2(1f, 4f)).AddComponent<Obstacle2D>();
            // Jumping from against the crate clears it without a knockdown.
            Seconds(1f);
            // After one second she is resting against the crate. She holds the jump until she is
            // past its far edge at 4.5.
            Press(Key.Space);
            Until(() => motor.transform.position.x > 5f);
            Release(Key.Space);
            Assert.True(knockdown.HasControl);
            // Jumping into the wall's face knocks her down.
            Until(() => motor.IsGrounded && motor.transform.position.x > 8f);
            Press(Key.Space);
            Until(() => !knockdown.HasControl, 2f);
            Assert.Equal(PlayerControlState.KnockedDown, knockdown.State);
            // She is knocked down short of the wall's face at 11.5 and never passes through it.
            Assert.True(motor.transform.position.x < 11.6f);
        }

        [Fact]
        public void ANonPushableObstacleMakesItsBodyStatic()
        {
            PlayerMotor2D motor = Player();
            GameObject rock = Box("Rock", new Vector2(4f, 0.5f), new Vector2(1f, 1f));
            Rigidbody2D body = rock.AddComponent<Rigidbody2D>();
            rock.AddComponent<Obstacle2D>();
            // Adding Obstacle2D to an object that already has a non-pushable Rigidbody2D turns the
            // body static right away.
            Assert.Equal(RigidbodyType2D.Static, body.bodyType);
            Seconds(1.5f);
            Assert.Equal(4f, rock.transform.position.x, 3);
            // The rock does not move when she hits it, and she stops at the same 3.1 as against
            // the crate.
            Assert.Equal(3.1f, motor.transform.position.x, 2);
        }

        // ---- C05 speed shaping ----

        [Fact]
        public void C05_SpeedShaping()
        {
            PlayerMotor2D motor = Player();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            // With anchors A 10, B 12, C 16 and D 20, she runs at 3 from A to B, changes speed
            // from 3 to 9 between B and C, and holds 9 from C to D.
            new GameObject("Profile").Add<SpatialSpeedProfile>("startSpeed", 3f, "endSpeed", 9f,
                "aStart", Anchor("aStart", 10f), "bTransitionStart", Anchor("bTransitionStart", 12f),
                "cTransitionEnd", Anchor("cTransitionEnd", 16f), "dEnd", Anchor("dEnd", 20f));
            // The boost trigger spans x 23.75 to 24.25, and the ceiling zone spans 35 to 45. The
            // drift zone covers x 55 to 65 and y 0 to 30.
            Box("Boost", new Vector2(24f, 1f), new Vector2(0.5f, 2f), true).Add<MomentumSetTrigger2D>("targetMomentum", 8f);
            Box("Slow", new Vector2(40f, 1f), new Vector2(10f, 2f), true).Add<MomentumCeilingZone2D>("speedCeiling", 2f, "deceleration", 20f);
            GameObject gem = Box("Gem", new Vector2(3f, 1f), new Vector2(0.5f, 0.5f), true);
            gem.AddComponent<Collectible2D>();
            Box("Drift", new Vector2(60f, 15f), new Vector2(10f, 30f), true).AddComponent<FallSpeedLimitZone2D>();

            // The gem adds momentum to her run of 5 and goes.
            Until(() => gem == null);
            Assert.True(momentum.CurrentSpeed > 6f);
            // The profile holds the start speed before B, shapes B..C, holds the end speed to D.
            Until(() => motor.transform.position.x > 11f);
            Assert.Equal(3f, momentum.CurrentSpeed, 3);
            Until(() => motor.transform.position.x > 14f);
            // x 14 lies halfway between B and C, so the speed is near the midpoint of 3 and 9,
            // which is 6.
            Assert.InRange(momentum.CurrentSpeed, 5f, 7f);
            Until(() => motor.transform.position.x > 17f);
            Assert.Equal(9f, momentum.CurrentSpeed, 3);
            // The boost sets the momentum once she is through.
            Until(() => motor.transform.position.x > 23f);
            // After D she is no longer held at 9, and she is below 7.5 before the boost is
            // reached.
            Assert.True(momentum.CurrentSpeed < 7.5f);
            Until(() => momentum.CurrentSpeed > 7.5f);
            // The momentum jumps to 8 only while she is crossing the boost's span.
            Assert.InRange(motor.transform.position.x, 23.3f, 24.5f);
            // The ceiling bleeds her down to its cap.
            Until(() => motor.transform.position.x > 40f);
            // Inside the ceiling zone, a deceleration of 20 brings her down to the cap of 2 before
            // she reaches x 40.
            Assert.Equal(2f, momentum.CurrentSpeed, 3);

            // Falling through the drift zone: a slow fall, and the momentum capped.
            motor.transform.position = new Vector3(58f, 28f, 0f);
            Seconds(1f);
            Assert.Equal(-4f, motor.Body.linearVelocity.y, 3);
            // With the zone's default settings, her fall is held at -4 and her momentum at 1.5.
            Assert.Equal(1.5f, momentum.CurrentSpeed, 3);
        }

        [Fact]
        public void ProfileEasesBackAfterAKnockdownInsideIt()
        {
            PlayerMotor2D motor = Player();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            var knockdown = motor.GetComponent<PlayerKnockdownController>();
            // Start and end speeds are both 8, and B and C coincide at 0, so from 0 to D at 100
            // the profile asks for 8.
            new GameObject("Profile").Add<SpatialSpeedProfile>("startSpeed", 8f, "endSpeed", 8f,
                "aStart", Anchor("aStart", -10f), "bTransitionStart", Anchor("bTransitionStart", 0f),
                "cTransitionEnd", Anchor("cTransitionEnd", 0f), "dEnd", Anchor("dEnd", 100f));
            Seconds(0.5f);
            Assert.Equal(8f, momentum.CurrentSpeed, 3);
            knockdown.TryKnockdown(Vector2.left);
            Until(() => knockdown.HasControl);
            float back = momentum.CurrentSpeed;
            // When control returns after the knockdown, her momentum is below 6.
            Assert.True(back < 6f);
            // Eased, not snapped (the momentum's own pull toward its passive speed slows it).
            Seconds(0.2f);
            // Over 0.2 s the speed rises by 0.1 to 1.3, which means it eases back rather than
            // jumping.
            Assert.InRange(momentum.CurrentSpeed - back, 0.1f, 1.3f);
            Until(() => momentum.CurrentSpeed > 7.99f, 5f);
            Seconds(0.5f);
            Assert.Equal(8f, momentum.CurrentSpeed, 3);
        }

        [Fact]
        public void BoostAndPickupFireOnceAndOnlyForHer()
        {
            PlayerMotor2D motor = Player();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            // The boost sets momentum to 9 at x 3. The gem at x 8 is only deactivated when
            // collected, not destroyed.
            Box("Boost", new Vector2(3f, 1f), new Vector2(0.5f, 2f), true).Add<MomentumSetTrigger2D>("targetMomentum", 9f);
            GameObject gem = Box("Gem", new Vector2(8f, 1f), new Vector2(0.5f, 0.5f), true);
            gem.Add<Collectible2D>("destroyOnCollect", false);
            // Another body passing through the boost first does not use it up.
            Rigidbody2D ball = Box("Ball", new Vector2(3f, -2f), new Vector2(0.3f, 0.3f)).AddComponent<Rigidbody2D>();
            ball.bodyType = RigidbodyType2D.Kinematic;
            ball.linearVelocity = new Vector2(0f, 20f);
            Assert.Equal(4f, momentum.CurrentSpeed, 3);
            Until(() => motor.transform.position.x > 3f);
            // She still gets the boost, so the ball's pass did not use it up.
            Assert.True(momentum.CurrentSpeed > 8.5f);
            Until(() => !gem.activeSelf);
            // The gem object still exists after pickup and is only inactive.
            Assert.True(gem != null);
            // Run through both again: neither fires a second time.
            Seconds(1f);
            // She is put back before the boost at standing height, and by now her speed has
            // settled back to 5.
            motor.transform.position = new Vector3(1f, 0.8f, 0f);
            Until(() => motor.transform.position.x > 3.5f);
            Assert.Equal(5f, momentum.CurrentSpeed, 3);
            Until(() => motor.transform.position.x > 8.5f);
            // Her speed stays 5 past both the boost and the gem.
            Assert.Equal(5f, momentum.CurrentSpeed, 3);
        }

        [Fact]
        public void SpeedZonesNeverSpeedHerUpOrSlowHerOnTheGround()
        {
            PlayerMotor2D motor = Player();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            // Both zones cover x -5 to 15 and y -1 to 3 around her grounded run. The drift zone's
            // cap of 1.5 is below her speed, and the ceiling of 8 is above it.
            Box("Drift", new Vector2(5f, 1f), new Vector2(20f, 4f), true).AddComponent<FallSpeedLimitZone2D>();
            Box("Cap", new Vector2(5f, 1f), new Vector2(20f, 4f), true).Add<MomentumCeilingZone2D>("speedCeiling", 8f);
            Seconds(1.5f);
            Assert.True(motor.IsGrounded);
            // On the ground, neither zone raises her speed nor lowers it.
            Assert.Equal(5f, momentum.CurrentSpeed, 3);
        }

        // ---- C06 fall recovery ----

        private FallRecoveryZone2D LedgeOverAPit(PlayerMotor2D motor, float width, FallRecoveryZone2D.Mode mode)
        {
            // The ledge is centred on x 0 with its top at 10. She starts 1 in from its left end at
            // standing height 10.8. The net covers x -30 to 30 and y -5 to 25.
            Box("Ledge", new Vector2(0f, 9.5f), new Vector2(width, 1f)).AddComponent<GroundSurface2D>();
            motor.transform.position = new Vector3(-width * 0.5f + 1f, 10.8f, 0f);
            return Box("Net", new Vector2(0f, 10f), new Vector2(60f, 30f), true).Add<FallRecoveryZone2D>("mode", mode);
        }

        [Fact]
        public void C06_FallRecovery()
        {
            PlayerMotor2D motor = Player();
            // The 6-wide ledge spans -3 to 3, and she runs off its right end.
            FallRecoveryZone2D net = LedgeOverAPit(motor, 6f, FallRecoveryZone2D.Mode.DropDistance);
            // She runs off the ledge; 4.5 below it she is put back over its centre, 1.5 up.
            float lowest = 99f;
            // The loop stops at the first recovery, or after 120 frames, while tracking the lowest
            // height she reached.
            for (int i = 0; i < 120 && net.Recoveries == 0; i++) { Engine.Frame(); lowest = Mathf.Min(lowest, motor.transform.position.y); }
            Assert.Equal(1, net.Recoveries);
            // Her drop from 10.8 is 4.5, so the lowest point is about 6.3.
            Assert.InRange(lowest, 5.5f, 6.5f);
            Assert.Equal(0f, motor.transform.position.x, 1);
            // She is put back over the ledge's centre at x 0, up to 1.5 above her 10.8 standing
            // height, and may already have fallen a little.
            Assert.InRange(motor.transform.position.y, 11.8f, 12.3f);
            Seconds(0.4f);
            Assert.True(motor.IsGrounded);
            Assert.Equal(10.8f, motor.transform.position.y, 2);
        }

        [Fact]
        public void OffScreenRecoveryDropsHerStraightInFromAboveTheView()
        {
            PlayerMotor2D motor = Player();
            FallRecoveryZone2D net = LedgeOverAPit(motor, 6f, FallRecoveryZone2D.Mode.OffScreen);
            Until(() => net.Recoveries == 1);
            Assert.Equal(0f, motor.transform.position.x, 1);
            // Above 17 means she is brought back in from above the view.
            Assert.True(motor.transform.position.y > 17f);
            // No run until she lands back on the ledge.
            while (!motor.IsGrounded) { Assert.Equal(0f, motor.Body.linearVelocity.x); Engine.Frame(); }
            Assert.Equal(10.8f, motor.transform.position.y, 2);
        }

        [Fact]
        public void RecoveryNeedsAStandAndKeepsHerOffAWideLedgesEnd()
        {
            PlayerMotor2D motor = Player();
            FallRecoveryZone2D net = LedgeOverAPit(motor, 10f, FallRecoveryZone2D.Mode.DropDistance);
            // Past the end of the world, with no stand in the zone first: no recovery.
            var far = Box("Far Net", new Vector2(2100f, 0f), new Vector2(40f, 40f), true).AddComponent<FallRecoveryZone2D>();
            motor.transform.position = new Vector3(2100f, 5f, 0f);
            Seconds(1.5f);
            Assert.Equal(0, far.Recoveries);
            // Without a recovery she just keeps falling.
            Assert.True(motor.transform.position.y < -10f);
            // Off the end of a wide ledge she comes back 2 inside its edge.
            motor.transform.position = new Vector3(2f, 10.8f, 0f);
            // Zeroing her velocity clears the fall before she is put back onto the ledge.
            motor.Body.linearVelocity = Vector2.zero;
            Until(() => net.Recoveries == 1);
            // The 10-wide ledge ends at 5, so x 3 is 2 inside its edge. On the 6-wide ledge she
            // came back at the centre instead.
            Assert.Equal(3f, motor.transform.position.x, 1);
        }

        // ---- C07 free-move zone ----

        [Fact]
        public void C07_FreeMoveZone()
        {
            PlayerMotor2D motor = Player();
            var blocker = new GameObject("Blocker").AddComponent<BoxCollider2D>();
            blocker.size = new Vector2(0.5f, 1f);
            // The zone covers x 10 to 20 and y 0 to 4.
            FreeMoveZone2D zone = Box("Walk", new Vector2(15f, 2f), new Vector2(10f, 4f), true)
                .Add<FreeMoveZone2D>("backtrackBlocker", blocker);
            Assert.False(zone.BlockerActive);

            // Inside, the auto-run eases out and she stands; the blocker closes behind her.
            Until(() => zone.PlayerInside);
            Seconds(1.5f);
            Assert.Same(zone, motor.AutoRunOwner);
            Assert.Equal(0f, motor.AutoRunWeight);
            Assert.Equal(0f, motor.Body.linearVelocity.x);
            Assert.True(zone.BlockerActive);
            // The blocker closes at the zone's left edge 10 minus half its 0.5 width, centred on
            // the zone's y. Its height is stretched to the zone's 4.
            Assert.Equal(new Vector2(9.75f, 2f), (Vector2)blocker.transform.position);
            Assert.Equal(4f, blocker.size.y);

            // She walks herself: back into the blocker, then out of the far side.
            Press(Key.A);
            Seconds(2f);
            // Walking left, she stops 0.4 right of the blocker's face at 10.
            Assert.Equal(10.4f, motor.transform.position.x, 1);
            Release(Key.A);
            Press(Key.D);
            Until(() => !zone.PlayerInside);
            Release(Key.D);
            // Outside, the auto-run eases back in and the zone lets go.
            Seconds(1.5f);
            Assert.Equal(1f, motor.AutoRunWeight);
            Assert.Null(motor.AutoRunOwner);
            // Outside the zone the auto-run is back at full weight, and she runs at 5 again.
            Assert.Equal(5f, motor.Body.linearVelocity.x, 2);
            // The blocker stays closed after she leaves the zone.
            Assert.True(zone.BlockerActive);
        }

        [Fact]
        public void BlockerClosesOnlyOnceSheIsFarEnoughIn()
        {
            PlayerMotor2D motor = Player();
            var blocker = new GameObject("Blocker").AddComponent<BoxCollider2D>();
            FreeMoveZone2D zone = Box("Walk", new Vector2(15f, 2f), new Vector2(10f, 4f), true)
                .Add<FreeMoveZone2D>("backtrackBlocker", blocker, "easeSeconds", 0.1f);
            Until(() => zone.PlayerInside);
            Seconds(1f);
            Assert.True(motor.transform.position.x < 11f);
            Assert.False(zone.BlockerActive);
            Press(Key.D);
            Until(() => zone.BlockerActive, 1f);
            // The blocker closes only when she is between 11.5 and 11.7, well past the zone's left
            // edge at 10.
            Assert.InRange(motor.transform.position.x, 11.5f, 11.7f);
        }

        // ---- C08 wrap zone ----

        [Fact]
        public void C08_WrapZone()
        {
            PlayerMotor2D motor = Player();
            Transform view = Camera.main.transform;
            // The band spans x 0 to 20.
            WrapZone2D band = Box("Loop", new Vector2(10f, 2f), new Vector2(20f, 6f), true).AddComponent<WrapZone2D>();
            // Through the right edge she comes back in at the left, and the camera moves with her.
            float x = 0f, viewX = 0f;
            // The loop runs while her x does not decrease, recording her last x and the camera's
            // x, and ends on the frame where she wraps back.
            while (motor.transform.position.x >= x)
            {
                x = motor.transform.position.x;
                viewX = view.position.x;
                Assert.True(x < 21f);
                Engine.Frame();
            }
            Assert.Equal(1, band.SidewaysWraps);
            Assert.InRange(motor.transform.position.x, 0.5f, 0.8f);
            // The camera moves left by nearly the band's width of 20.
            Assert.InRange(view.position.x - viewX, -19.8f, -19.2f);
            // Her height is unchanged by the sideways wrap.
            Assert.Equal(0.8f, motor.transform.position.y, 2);
        }

        [Fact]
        public void BottomWrapLetsHerBackInAboveTheViewAtMostThreeTimes()
        {
            PlayerMotor2D motor = Player();
            Box("Ledge", new Vector2(0f, 19.5f), new Vector2(4f, 1f)).AddComponent<GroundSurface2D>();
            motor.transform.position = new Vector3(-1f, 20.8f, 0f);
            // The band covers x -10 to 30 and y 17 to 23. She runs off the 4-wide ledge and falls
            // out through its bottom.
            WrapZone2D band = Box("Loop", new Vector2(10f, 20f), new Vector2(40f, 6f), true).AddComponent<WrapZone2D>();
            float highest = 0f;
            Until(() => band.BottomWraps == 1);
            // The loop tracks her highest point until she lands, up to 300 frames.
            for (int i = 0; i < 300 && !motor.IsGrounded; i++) { highest = Mathf.Max(highest, motor.transform.position.y); Engine.Frame(); }
            Assert.Equal(3, band.BottomWraps);
            Assert.Equal(0, band.SidewaysWraps);
            // She re-enters above the band's top at 23.
            Assert.True(highest > 24f);
            // After the third bottom wrap she is not caught again and lands on the ground.
            Assert.Equal(0.8f, motor.transform.position.y, 2);
        }

        // ---- C09 zone span ----

        [Fact]
        public void C09_ZoneSpan()
        {
            Transform right = Anchor("right", 10f);
            // The box is fitted to the anchors, giving x 2 to 10 and y -1 to 5.
            ZoneSpan2D span = Box("Zone", Vector2.zero, Vector2.one, true).Add<ZoneSpan2D>(
                "left", Anchor("left", 2f), "right", right, "top", Anchor("top", 0f, 5f), "bottom", Anchor("bottom", 0f, -1f));
            var box = span.GetComponent<BoxCollider2D>();
            Assert.Equal(new Vector3(2f, -1f, 0f), box.bounds.min);
            Assert.Equal(new Vector3(10f, 5f, 0f), box.bounds.max);
            right.position = new Vector3(14f, 0f, 0f);
            // Moving an anchor does not move the box by itself. Calling Fit() refits it.
            span.Fit();
            Assert.Equal(new Vector3(14f, 5f, 0f), box.bounds.max);
            // Only the right edge follows the moved anchor, and the left edge stays at 2.
            Assert.Equal(2f, box.bounds.min.x);
        }

        [Fact]
        public void ZoneSpanKeepsEmptyEdgesAndCollapsesCrossedOnes()
        {
            // Only a left anchor, right of the box's right edge: zero width at the anchor.
            var box = Box("Crossed", new Vector2(3f, 0f), new Vector2(2f, 2f), true).Add<ZoneSpan2D>("left", Anchor("left", 6f)).GetComponent<BoxCollider2D>();
            Assert.Equal(new Vector3(6f, -1f, 0f), box.bounds.min);
            // The width collapses to zero at 6, while the edges without anchors keep their y of -1
            // to 1.
            Assert.Equal(new Vector3(6f, 1f, 0f), box.bounds.max);
        }
    }
}
