/*
 * Names three camera modes numbered from 1, so zero matches none.
 */
namespace GiftForPlayerOne
{
    public enum PerspectiveCameraTestMode
    {
        OrthographicBaseline = 1,
        PerspectiveFixed = 2,
        PerspectiveHeightAware = 3
    }
}
