/*
 * Builds the "Setting Changed" analytics event. It records the setting name and its old and new
 * values as untyped objects.
 */
namespace GG.Models.AnalyticsEvents;

public class SettingChangedEvent : AnalyticsEvent
{
    public SettingChangedEvent(string settingName, object oldValue, object newValue)
        : base("Setting Changed")
    {
        Properties["setting"] = settingName;
        Properties["value_old"] = oldValue;
        Properties["value_new"] = newValue;
    }
}
