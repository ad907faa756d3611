/*
 * Builds the overlay-viewed analytics event from a property set supplied by the caller.
 */
namespace GG.Models.AnalyticsEvents;

public class ScreenOverlayViewedEvent : AnalyticsEvent
{
    public ScreenOverlayViewedEvent(string triggeredName, IDictionary<string, object> properties)
        : base("Overlay Viewed on Screen")
    {
        foreach (var (key, value) in properties) Properties[key] = value;

        // This is set after the copy, so it overwrites any triggered_name key the caller passed.
        Properties["triggered_name"] = triggeredName;
    }
}
