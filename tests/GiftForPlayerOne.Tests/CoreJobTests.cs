/*
 * Scene tests for the player's core loop: auto-run and steering, jumping with coyote time and
 * input buffering, knockdown and recovery, and stage changes with their momentum. Each test builds
 * the player with Player(), moves time on with Seconds, Engine.Frame or Engine.Frames, holds and
 * lets go of keys with Press and Release, and then reads the motor, momentum, knockdown and stage
 * components. Event lists are subscribed before the action they record, so an asserted list gives
 * the order the events fired in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace GiftForPlayerOne.Tests
{
    public sealed class CoreJobTests : SceneTest
    {
        /// <summary>
        /// Runs as one continuous sequence, so each part starts from wherever the previous part
        /// left her.
        /// </summary>
        [Fact]
        public void C01_RunAndJump()
        {
            PlayerMotor2D motor = Player();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            Seconds(1f);
            Assert.True(motor.IsGrounded);
            // After a second she has landed, and the auto-run drives the body at the momentum
            // speed to two decimals.
            Assert.Equal(momentum.CurrentSpeed, motor.Body.linearVelocity.x, 2);

            // A steers her back; releasing hands the run back to auto-run.
            Press(Key.A);
            Seconds(0.2f);
            // Only the sign is checked: 0.2 s is enough for the steer to turn her round, not for
            // any particular speed.
            Assert.True(motor.Body.linearVelocity.x < 0f);
            Release(Key.A);
            Seconds(0.2f);
            Assert.True(motor.Body.linearVelocity.x > 0f);

            // A held jump reaches about jumpHeight above the ground, then lands.
            float ground = motor.transform.position.y, peak = ground;
            Press(Key.Space);
            // Height is sampled once per frame, so the peak is the highest sampled frame; the 2.5
            // to 3.0 band below absorbs that sampling error.
            for (int i = 0; i < 60; i++) { Engine.Frame(); peak = Mathf.Max(peak, motor.transform.position.y); }
            Release(Key.Space);
            Assert.InRange(peak - ground, 2.5f, 3.0f);
            Seconds(1f);
            Assert.True(motor.IsGrounded);
            Assert.Equal(ground, motor.transform.position.y, 1);

            // Released early, the jump is cut short.
            float cutPeak = ground;
            Press(Key.Space);
            // Six frames of hold, then release: the peak must stay under the 2.5 floor of a full
            // jump yet above 0.3, so the release shortens the jump rather than cancelling it.
            Engine.Frames(6);
            Release(Key.Space);
            for (int i = 0; i < 60; i++) { Engine.Frame(); cutPeak = Mathf.Max(cutPeak, motor.transform.position.y); }
            Assert.InRange(cutPeak - ground, 0.3f, 2f);
        }

        [Fact]
        public void AutoRunWeightScalesTheRunAndZeroStopsIt()
        {
            PlayerMotor2D motor = Player();
            Seconds(0.5f);
            motor.AutoRunWeight = 0.5f;
            Seconds(0.2f);
            float speed = motor.GetComponent<SpeedMomentumController>().CurrentSpeed;
            Assert.Equal(0.5f * speed, motor.Body.linearVelocity.x, 2);
            motor.AutoRunWeight = 0f;
            // The 0.2 s before x is read lets the earlier run die out; over the next 0.5 s x must
            // not change at the third decimal.
            Seconds(0.2f);
            float x = motor.transform.position.x;
            Seconds(0.5f);
            Assert.Equal(x, motor.transform.position.x, 3);
        }

        [Fact]
        public void CoyoteTimeLetsHerJumpJustAfterTheLedge()
        {
            // A short platform high up: she runs off its end, then presses within coyote time.
            PlayerMotor2D motor = Player();
            motor.transform.position = new Vector3(-8f, 10.8f, 0f);
            Box("Ledge", new Vector2(-9f, 9.5f), new Vector2(4f, 1f)).AddComponent<GroundSurface2D>();
            Seconds(0.3f);
            while (motor.IsGrounded) Engine.Frame();
            Engine.Frames(3);
            Press(Key.Space);
            Engine.Frames(3);
            // She is falling at this point, so an upward speed above 5 can only come from the
            // jump.
            Assert.True(motor.Body.linearVelocity.y > 5f);
        }

        [Fact]
        public void JumpPressedAgainWithinCoyoteTimeOfAJumpDoesNotJumpTwice()
        {
            PlayerMotor2D motor = Player();
            Seconds(0.5f);
            Press(Key.Space);
            Release(Key.Space);
            float rising = motor.Body.linearVelocity.y;
            Press(Key.Space);
            Release(Key.Space);
            // Gravity acts between the two presses, so her vertical speed must end more than 1
            // below the first jump's speed; a second impulse would have raised it.
            Assert.True(motor.Body.linearVelocity.y < rising - 1f);
        }

        [Fact]
        public void JumpPressedLongBeforeLandingIsNotKept()
        {
            PlayerMotor2D motor = Player();
            // Dropped from 8 up: after 1.5 s she must be grounded with a vertical speed under 0.5,
            // which a jump fired on landing would break.
            motor.transform.position = new Vector3(0f, 8f, 0f);
            // Pressed long before landing: the buffer runs out, so she lands and keeps running.
            Press(Key.Space);
            Release(Key.Space);
            Seconds(1.5f);
            Assert.True(motor.IsGrounded);
            Assert.True(Mathf.Abs(motor.Body.linearVelocity.y) < 0.5f);
        }

        [Fact]
        public void C03_Knockdown()
        {
            PlayerMotor2D motor = Player();
            var knockdown = motor.GetComponent<PlayerKnockdownController>();
            var momentum = motor.GetComponent<SpeedMomentumController>();
            var states = new List<PlayerControlState>();
            knockdown.StateChanged += states.Add;
            Seconds(1f);

            // A trip trigger in her path knocks her down once.
            var trip = Box("Trip", new Vector2(motor.transform.position.x + 2f, 0.5f), new Vector2(0.5f, 1f), true).AddComponent<TripTrigger2D>();
            float speed = momentum.CurrentSpeed;
            while (!trip.Tripped) Engine.Frame();
            Assert.Equal(PlayerControlState.KnockedDown, knockdown.State);
            Assert.False(knockdown.HasControl);
            // The knockdown also takes more than 3 off her momentum speed.
            Assert.True(momentum.CurrentSpeed < speed - 3f);
            // Refused while down.
            Assert.False(knockdown.TryKnockdown(Vector2.left));

            // At 0.7 s she is getting up and by 1.3 s she is back in control; only these two
            // sample points are fixed.
            Seconds(0.7f);
            Assert.Equal(PlayerControlState.Recovering, knockdown.State);
            Seconds(0.6f);
            Assert.Equal(PlayerControlState.InControl, knockdown.State);
            // Exactly three changes in this order; a repeated state or a second knockdown would
            // add entries.
            Assert.Equal(new[] { PlayerControlState.KnockedDown, PlayerControlState.Recovering, PlayerControlState.InControl }, states);
            // Immunity refuses a knockdown just after recovering, then wears off.
            Assert.False(knockdown.TryKnockdown(Vector2.left));
            Seconds(0.6f);
            Assert.True(knockdown.TryKnockdown(Vector2.left));
        }

        [Fact]
        public void KnockdownImpulsePushesHerAlongTheSeparation()
        {
            PlayerMotor2D motor = Player();
            var knockdown = motor.GetComponent<PlayerKnockdownController>();
            Seconds(0.5f);
            float before = motor.Body.linearVelocity.x;
            // Accepted because she is in control; the two frames let the impulse reach the body
            // before its velocity is read.
            Assert.True(knockdown.TryKnockdown(Vector2.left));
            Engine.Frames(2);
            Assert.True(motor.Body.linearVelocity.x < before - 1f);
            // While down she gets no run from input or auto-run: the carried speed is damped away.
            Press(Key.D);
            Seconds(0.5f);
            Assert.Equal(0f, motor.Body.linearVelocity.x, 2);
        }

        [Fact]
        public void C11_Stages()
        {
            Player();
            var runtime = Object.FindAnyObjectByType<StageRuntimeController>();
            var director = Object.FindAnyObjectByType<StageDirector>();
            var momentum = Object.FindAnyObjectByType<SpeedMomentumController>();
            var entered = new List<(StageId, string)>();
            var changed = new List<StageProfile>();
            director.StageEntered += (id, msg) => entered.Add((id, msg));
            runtime.OnStageChanged += changed.Add;

            // Fields are set by name through chained Set calls; displayName becomes the message
            // passed to StageEntered.
            var profile = ScriptableObject.CreateInstance<StageProfile>()
                .Set("stage", StageId.PrimarySchool).Set("displayName", "Primary").Set("targetMomentum", 7f);
            Assert.True(runtime.ApplyStage(profile));
            // The checks below show that the refused null call left the stage unchanged and raised
            // neither event.
            Assert.False(runtime.ApplyStage(null));
            Assert.Equal(StageId.PrimarySchool, runtime.CurrentStage);
            Assert.Equal(StageId.PrimarySchool, director.CurrentStage);
            Assert.Equal((StageId.PrimarySchool, "Primary"), entered[0]);
            Assert.Same(profile, Assert.Single(changed));
            Assert.Equal(7f, momentum.CurrentSpeed, 3);

            // A stage trigger in her path enters its stage once.
            var trigger = Box("Enter High", new Vector2(4f, 1f), new Vector2(1f, 3f), true)
                .Add<NarrativeStageTrigger2D>("stage", StageId.HighSchool, "message", "High");
            Seconds(2f);
            Assert.Equal(StageId.HighSchool, director.CurrentStage);
            // Two entries: one from ApplyStage above and one from the trigger.
            Assert.Equal(2, entered.Count);
            // Stages is indexed by the StageId value; MiddleSchool, which was passed over, stays
            // unmarked.
            Assert.True(director.Stages[(int)StageId.HighSchool].entered);
            Assert.False(director.Stages[(int)StageId.MiddleSchool].entered);
        }

        [Fact]
        public void StageProfileMomentumIsClampedAndCanBeSkipped()
        {
            Player();
            var runtime = Object.FindAnyObjectByType<StageRuntimeController>();
            var momentum = Object.FindAnyObjectByType<SpeedMomentumController>();
            // A target of 50 is clamped to the momentum controller's maximum speed.
            runtime.ApplyStage(ScriptableObject.CreateInstance<StageProfile>().Set("targetMomentum", 50f));
            Assert.Equal(momentum.MaximumSpeed, momentum.CurrentSpeed);
            // With applyMomentumOnEnter off, the target of 1 is ignored and the speed stays at the
            // maximum set just before.
            runtime.ApplyStage(ScriptableObject.CreateInstance<StageProfile>().Set("applyMomentumOnEnter", false).Set("targetMomentum", 1f));
            Assert.Equal(momentum.MaximumSpeed, momentum.CurrentSpeed);
        }
    }
}
