/*
 * Ranks overlay priority; Low is -1, so it sorts below Normal (0).
 */
namespace GG.Models.OverlayNotification;

public enum OverlayPriority
{
    Normal,
    High,
    Urgent,
    Low = -1
}
