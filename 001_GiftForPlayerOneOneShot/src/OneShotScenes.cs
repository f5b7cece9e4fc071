/*
 * Constant scene identifiers: each of two scenes, the production main one and a legacy
 * experimental one, pairs a fixed asset GUID with its project path.
 */
using UnityEngine;

namespace GiftForPlayerOne.OneShot
{
    public static class OneShotScenes
    {
        public const string ProductionGuid = "8147b8c701e43014e9cfca44f0ef0664";
        public const string ProductionPath = "Assets/Production/Scenes/FlowSpine_OneShot_Main.unity";
        public const string LegacyExperimentalGuid = "3d3a82c55810424bb1f8c8e2e79493c1";
        public const string LegacyExperimentalPath = "Assets/Production/Scenes/FlowSpine_OneShot.unity";
    }
}
