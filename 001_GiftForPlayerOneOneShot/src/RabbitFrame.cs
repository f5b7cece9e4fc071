/*
 * Two plain value structs: one bundles a frame's timing, velocity, grounding, pose, performance,
 * intensity and facing values; the other carries a frame index, step flag and volume, and
 * horizontal flip.
 */
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    public struct RabbitFrameInput
    {
        public float deltaTime;
        public float velocityX;
        public float velocityY;
        public bool grounded;
        public bool down;
        public string forcedPose;
        public string performance;
        public float intensity;
        public float facing;
    }

    public struct RabbitFrameResult
    {
        public int frame;
        public bool stepped;
        public float stepVolume;
        public bool flipX;
    }
}
