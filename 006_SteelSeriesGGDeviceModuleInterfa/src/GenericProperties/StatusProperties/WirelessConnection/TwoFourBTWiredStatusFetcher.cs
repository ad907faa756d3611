/*
 * Adds an extension that looks up the wireless connection entry in a status dictionary by the
 * shared WirelessConnection key, giving it typed as TwoFourBTWiredStatus, non-null whenever the
 * call returns true.
 */
using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.WirelessConnection;

public static class TwoFourBTWiredStatusFetcher
{
    public static bool TryGetTwoFourBTWiredStatus
       (this Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> dict,
        [NotNullWhen(returnValue: true)] out TwoFourBTWiredStatus? status)
    {
        return dict.TryGetStatusProperty
            <TwoFourBTWiredStatus, WirelessConnectionPropertyKey, WirelessConnectionTypes>
            (WirelessConnection.PropName, out status);
    }
}
