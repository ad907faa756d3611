/*
 * Declares overlay registration and settings, per product and per overlay name. All overlays or
 * one product's can be read. Settings can be updated for a whole product or one named overlay. A
 * named overlay can be shown, plainly or as feedback.
 */
using GG.Models.OverlayNotification;

namespace GG.Services.OverlayNotification;

public interface IOverlayNotificationService
{
    void RegisterOverlays(RegisterOverlayPayload payload);

    Overlays GetAllOverlays();

    ProductOverlays GetAllOverlaysByProduct(string productName);

    void UpdateOverlayByProduct(string productName, OverlaySettingsPayload payload);

    void UpdateOverlayByName(string productName, string overlayName, OverlaySettingsPayload payload);

    void ShowOverlayByName(string productName, string overlayName, ShowOverlayPayload payload);

    void ShowFeedbackOverlayByName(string productName, string overlayName, ShowFeedbackOverlayPayload payload);
}
