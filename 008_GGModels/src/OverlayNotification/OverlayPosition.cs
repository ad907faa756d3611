/*
 * Lists six overlay placements: top, center or bottom on each side.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayPosition
{
    TopRight,
    CenterRight,
    BottomRight,
    TopLeft,
    CenterLeft,
    BottomLeft
}
