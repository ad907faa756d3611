/*
 * A payload record that declares no members of its own.
 */
namespace GG.Models.OverlayNotification;

public record ShowFeedbackOverlayPayload
{
}
