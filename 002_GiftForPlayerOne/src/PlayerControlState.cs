/*
 * Names whether the player is in control, knocked down, or recovering.
 */
using UnityEngine;

namespace GiftForPlayerOne
{
    public enum PlayerControlState
    {
        InControl,
        KnockedDown,
        Recovering
    }
}
