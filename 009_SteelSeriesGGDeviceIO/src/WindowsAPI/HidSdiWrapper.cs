/*
 * Forwards HID attribute, preparsed-data and product-string calls on an open device handle to the
 * generated PInvoke methods behind IHidSdi.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Foundation;

namespace SteelSeries.GG.DeviceIO.WindowsAPI;

[ExcludeFromCodeCoverage]
internal class HidSdiWrapper : IHidSdi
{
    BOOLEAN IHidSdi.HidD_GetAttributes(SafeHandle hidDeviceObject, out HIDD_ATTRIBUTES attributes)
    {
        return PInvoke.HidD_GetAttributes(hidDeviceObject, out attributes);
    }

    /// <summary>
    /// Preparsed data allocated here must later be released with HidD_FreePreparsedData.
    /// </summary>
    BOOLEAN IHidSdi.HidD_GetPreparsedData(SafeHandle hidDeviceObject, out PHIDP_PREPARSED_DATA preparsedData)
    {
        return PInvoke.HidD_GetPreparsedData(hidDeviceObject, out preparsedData);
    }

    BOOLEAN IHidSdi.HidD_FreePreparsedData(PHIDP_PREPARSED_DATA preparsedData)
    {
        return PInvoke.HidD_FreePreparsedData(preparsedData);
    }

    BOOLEAN IHidSdi.HidD_GetProductString(SafeHandle hidDeviceObject, Memory<char> buffer)
    {
        // AsBytes reinterprets the chars as bytes, so the length the native call sees is twice the
        // char count, and the UTF-16 string fills the chars directly.
        return PInvoke.HidD_GetProductString(hidDeviceObject, MemoryMarshal.AsBytes(buffer.Span));
    }
}
