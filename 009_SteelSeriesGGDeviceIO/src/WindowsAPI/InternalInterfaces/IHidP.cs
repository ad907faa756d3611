/*
 * Reads a HID device's capability summary from its preparsed data.
 */
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Foundation;

namespace SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;

public interface IHidP
{
    NTSTATUS HidP_GetCaps(PHIDP_PREPARSED_DATA preparsedData, out HIDP_CAPS capabilities);
}
