// Stand-in for a HID device (not rebuilt: a device): one HID interface read from the devices file, with the
// reports it holds. Used by HidDeviceStandIn.
using Windows.Win32;

namespace HidDevice;

/// <summary>
/// One HID interface as the devices file describes it; ids and usages are hexadecimal strings. Serial tells
/// apart two interfaces that are otherwise alike. FeatureReports are the reports the device holds when it appears, each
/// in hexadecimal with its report id in the first byte.
/// </summary>
internal sealed record DeviceDescription(string VendorId, string ProductId, string UsagePage, string Usage, ushort InterfaceNumber,
    ushort InputReportSize, ushort OutputReportSize, ushort FeatureReportSize, string ProductName = "", ushort VersionNumber = 0,
    string Serial = "0", string[]? FeatureReports = null);

internal sealed class StandInDevice
{
    internal StandInDevice(DeviceDescription description)
    {
        Description = description;
        Vid = Convert.ToUInt16(description.VendorId, 16);
        Pid = Convert.ToUInt16(description.ProductId, 16);
        UsagePage = Convert.ToUInt16(description.UsagePage, 16);
        Usage = Convert.ToUInt16(description.Usage, 16);
        // A HID interface path as Windows names it, which is where 009 reads the interface number from.
        Path = $@"\\?\HID#VID_{Vid:X4}&PID_{Pid:X4}&MI_{description.InterfaceNumber:X2}#{description.Serial}#{{{PInvoke.GUID_DEVINTERFACE_HID}}}";
        foreach (var hex in description.FeatureReports ?? [])
        {
            var report = Convert.FromHexString(hex);
            Array.Resize(ref report, description.FeatureReportSize);
            FeatureReports[report[0]] = report;
        }
    }

    internal DeviceDescription Description { get; }
    internal ushort Vid { get; }
    internal ushort Pid { get; }
    internal ushort UsagePage { get; }
    internal ushort Usage { get; }
    internal string Path { get; }

    /// <summary>
    /// The number that stands for this device's file handle and preparsed data; given when the device appears.
    /// </summary>
    internal nint Handle { get; set; }

    /// <summary>
    /// Input reports the device has sent and nobody has read yet.
    /// </summary>
    internal Queue<byte[]> InputReports { get; } = new();

    /// <summary>
    /// The last feature report set under each report id (byte 0).
    /// </summary>
    internal Dictionary<byte, byte[]> FeatureReports { get; } = new();
}
