using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.LedBrightness;

/// <summary>
/// Provides a static method to fetch "led_brightness" typed properties from a
/// dictionary of properties.
/// </summary>
public static class GlobalLedBrightnessPropertyFetcher
{
    /// <summary>
    /// Returns true only when the led_brightness entry exists and is a GlobalLedBrightnessProperty.
    /// </summary>
    public static bool TryGetGlobalLedBrightnessProperty
       (this Dictionary<GenericPropertyKey, IGenericPropertyData> dict,
        [NotNullWhen(returnValue: true)] out GlobalLedBrightnessProperty? prop)
    {
        return dict.TryGetProperty
            <GlobalLedBrightnessProperty, LedBrightnessPropertyKey, LedBrightnessType>
            (LedBrightness.PropName, out prop);
    }
}
