/*
 * Lists overlay colors; Default aliases Blue, so both are 0.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayColor
{
    Blue,
    Red,
    Green,
    Default = Blue
}
