/*
 * Managed shape of the HID calls made on an open device handle. Results are BOOLEAN, and the
 * product string arrives in a char buffer.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Foundation;

namespace SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;

public interface IHidSdi
{
    BOOLEAN HidD_GetAttributes(SafeHandle hidDeviceObject, out HIDD_ATTRIBUTES attributes);
    BOOLEAN HidD_GetPreparsedData(SafeHandle hidDeviceObject, out PHIDP_PREPARSED_DATA preparsedData);
    BOOLEAN HidD_FreePreparsedData(PHIDP_PREPARSED_DATA preparsedData);
    BOOLEAN HidD_GetProductString(SafeHandle hidDeviceObject, Memory<char> buffer);
}
