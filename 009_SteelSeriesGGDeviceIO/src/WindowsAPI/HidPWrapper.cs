/*
 * Forwards HidP_GetCaps to native code. It fills HIDP_CAPS (usage page, report byte lengths) from
 * preparsed data and returns an NTSTATUS rather than a BOOLEAN.
 */
using System.Diagnostics.CodeAnalysis;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Foundation;

namespace SteelSeries.GG.DeviceIO.WindowsAPI;

[ExcludeFromCodeCoverage]
internal class HidPWrapper : IHidP
{
    NTSTATUS IHidP.HidP_GetCaps(PHIDP_PREPARSED_DATA preparsedData, out HIDP_CAPS capabilities)
    {
        return PInvoke.HidP_GetCaps(preparsedData, out capabilities);
    }
}
