/*
 * Gives each stage an explicit number from 0 to 12, so each value stays fixed even if members are
 * reordered.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    public enum StageId
    {
        SafeStart = 0,
        JumpSection = 1,
        ObstacleSection = 2,
        LowMomentumGap = 3,
        MomentumCollection = 4,
        Graduation = 5,
        Kindergarten = 6,
        PrimarySchool = 7,
        MiddleSchool = 8,
        HighSchool = 9,
        CollegeLost = 10,
        CollegeCreate = 11,
        Internship = 12
    }
}
