using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.BatteryLevels;

/// <summary>
/// Provides a static method to fetch single battery levels status from a
/// dictionary of status properties.
/// </summary>
public static class SingleBatteryStatusFetcher
{
    /// <summary>
    /// Returns false when the battery levels key is absent or its entry is not a
    /// SingleBatteryStatus; status is non-null only when true is returned.
    /// </summary>
    public static bool TryGetSingleBatteryStatus
       (this Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> dict,
        [NotNullWhen(returnValue: true)] out SingleBatteryStatus? status)
    {
        return dict.TryGetStatusProperty
            <SingleBatteryStatus, BatteryLevelsPropertyKey, BatteryLevelsTypes>
            (BatteryLevels.PropName, out status);
    }
}
