/*
 * Supplies horizontal movement, whether jump is held, and jump press and release queries.
 */
namespace GiftForPlayerOne
{
    public interface IPlayerInputSource
    {
        float Move { get; }
        bool JumpHeld { get; }
        bool ConsumeJumpPressed();
        bool ConsumeJumpReleased();
    }
}
