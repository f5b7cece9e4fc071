using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    // Turns the per-frame input into the frame the sheet should show. Clips and performances come from
    // the profile:
    //
    //   forced pose hint                play the hinted clip if it is forceable and really on the sheet
    //   run intensity                   prefer the run clip named by the active performance; fall back to Run
    //   run step frames (wrapped)       report a step when a step-event frame is entered
    //
    // A clip whose frames are not on the sheet is never sampled; fixed frame numbers are used instead.
    public sealed class RabbitPlayback
    {
        public float RunPhase { get; private set; }

        public float IdlePhase { get; private set; }

        // Reset when a held pose begins, so the pose plays from its first frame.
        public float PosePhase { get; private set; }

        public void ResetPosePhase() => PosePhase = 0f;
        private int lastRunFrame = -1;

        /// <summary>
        /// Returns an empty result (frame 0, no flip, no step) when there is no profile, an empty
        /// sheet, or neither the requested nor the Normal performance exists.
        /// </summary>
        public RabbitFrameResult Advance(in RabbitFrameInput input, RabbitAnimationProfile profile, int sheetLength)
        {
            var output = new RabbitFrameResult();
            if (profile == null || sheetLength <= 0)
                return output;

            int actingMin = profile.actingSheetMinLength;
            var perf = profile.FindPerformance(input.performance) ?? profile.FindPerformance("Normal");
            if (perf == null)
                return output;

            // A hint that names a different forced pose than the one asked for is dropped, so only
            // an exact pose name can force a clip.
            var hint = profile.FindClip(input.forcedPose);
            if (hint != null && !string.IsNullOrEmpty(hint.forcedPoseName) && input.forcedPose != hint.forcedPoseName)
                hint = null;
            bool hintOnSheet = hint != null && hint.forceable && hint.Available(sheetLength, actingMin);

            PosePhase += input.deltaTime;
            int frame;
            // Priority order: down, a forced clip on the sheet, look, airborne, running, idle.
            // Down wins over every pose hint.
            if (input.down)
                frame = FrameOf(profile, "Down", sheetLength, actingMin, 10);
            else if (hintOnSheet)
                frame = hint.FrameAt((int)(PosePhase * hint.fps));
            else if (input.forcedPose == "look")
                frame = FrameOf(profile, "look", sheetLength, actingMin, 11);
            else if (!input.grounded)
                if (input.velocityY > 0.5f)
                    frame = FrameOf(profile, "Jump", sheetLength, actingMin, 8);
                else
                {
                    var fall = Available(profile, perf.fallClip, sheetLength, actingMin);
                    frame = fall != null ? fall.FrameAt(0) : FrameOf(profile, "Fall", sheetLength, actingMin, 9);
                }
            else if (Mathf.Abs(input.velocityX) > 0.3f)
            {
                var run = Available(profile, perf.runClip, sheetLength, actingMin)
                          ?? Available(profile, "Run", sheetLength, actingMin)
                          ?? profile.FindClip("Run");
                // Without any Run clip the sheet is sampled at fixed frames 2 to 7, a six-frame
                // cycle.
                int length = run != null ? run.Length : 6;
                float rate = perf.runRate + perf.intensityRate * input.intensity;
                // Speed-driven runs scale with ground speed: at 4 units/s this is 5 + 4 x 1.9 =
                // 12.6 frames per second, before the performance rate.
                float speed = run == null || run.speedDriven ? 5f + Mathf.Abs(input.velocityX) * 1.9f : run.fps;
                RunPhase += input.deltaTime * speed * rate;
                // RunPhase keeps growing and is wrapped here, so a clip of any length cycles
                // without resetting the phase.
                int runFrame = (int)RunPhase % length;
                frame = run != null ? run.FrameAt(runFrame) : 2 + runFrame;
                // Comparing with the previous frame stops a step firing every tick while the same
                // step frame is held.
                if (run != null && run.HasStepEvent(runFrame) && frame != lastRunFrame)
                {
                    output.stepped = true;
                    output.stepVolume = perf.stepVolume;
                }
                lastRunFrame = frame;
            }
            else
            {
                // Idle plays on its own clock (phase times a scale), so the pose cadence and the run cadence
                // are independent.
                var idle = Available(profile, perf.idleClip, sheetLength, actingMin);
                float scale = perf.IdlePhaseScale;
                if (idle == null) { idle = profile.FindClip("Idle"); scale = 1f; }
                IdlePhase += input.deltaTime * RabbitAnimationProfile.IdleBaseFps;
                // Without any Idle clip frames 0 and 1 alternate, as the default Idle clip does.
                frame = idle != null ? idle.FrameAt((int)(IdlePhase * scale)) : (int)IdlePhase % 2;
            }

            output.frame = frame;
            output.flipX = input.facing < 0f;
            // The hint's flip applies even when the hint is not on the sheet, overriding the
            // facing direction.
            if (hint != null)
            {
                if (hint.flip == RabbitAnimationProfile.FlipMode.FaceBack)
                    output.flipX = true;
                else if (hint.flip == RabbitAnimationProfile.FlipMode.Alternate)
                {
                    float period = Mathf.Max(0.01f, hint.flipPeriod);
                    // With period 1 and duty 0.25 the sprite is flipped for the first
                    // quarter-second of every second.
                    output.flipX = Mathf.Repeat(PosePhase, period) < period * hint.flipDuty;
                }
            }
            return output;
        }

        // A clip by id, but only if its frames are really on the sheet -- otherwise the caller must fall
        // back explicitly rather than sample a frame the sheet does not have.
        private static RabbitAnimationProfile.Clip Available(RabbitAnimationProfile profile, string id, int sheetLength, int actingMin)
        {
            var clip = profile.FindClip(id);
            return clip != null && clip.Available(sheetLength, actingMin) ? clip : null;
        }

        private static int FrameOf(RabbitAnimationProfile profile, string id, int sheetLength, int actingMin, int fallback)
        {
            var clip = Available(profile, id, sheetLength, actingMin);
            return clip != null ? clip.FrameAt(0) : fallback;
        }
    }
}
