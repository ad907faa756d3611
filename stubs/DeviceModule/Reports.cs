// Stand-in for a device-module plug-in (none is in the repo): the HID feature reports through which the stand-in
// mouse keeps its settings, laid out with 006's report serializer. Byte 0 of each report is its report id.
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.Serialization;

namespace DeviceModule;

/// <summary>
/// A feature report that is either read from the device or written to it.
/// </summary>
public abstract record FeatureReport : SerializableApiBase<DeviceSerializationContext>
{
    public bool Write { get; init; }

    protected override ReportInfo<DeviceSerializationContext>[] RequiredChunks(DeviceSerializationContext context) =>
        [Write ? new() { OutputType = ReportType.FeatureReport, NumChunks = 1 } : new() { InputType = ReportType.FeatureReport, NumChunks = 1 }];
}

/// <summary>
/// Feature report 1: the LED brightness (0 to 100) and the active onboard profile slot (1 to 3).
/// </summary>
public record GlobalSettingsReport : FeatureReport
{
    public const byte ReportId = 1;

    [OutputPrimitive(1)] [InputPrimitive(1)]
    public byte Brightness { get; set; }

    [OutputPrimitive(2)] [InputPrimitive(2)]
    public byte ActiveSlot { get; set; }
}

/// <summary>
/// Feature reports 0x11 to 0x13: onboard profile slots 1 to 3, each the profile's guid (text, empty when the slot
/// holds no profile) and its name.
/// </summary>
public record ProfileSlotReport : FeatureReport
{
    public const byte FirstReportId = 0x10;

    [OutputString(1, Encoding = SupportedStringEncodingType.ASCII, ByteLength = 36)]
    [InputString(1, Encoding = SupportedStringEncodingType.ASCII, ByteLength = 36)]
    public string Guid { get; set; } = "";

    [OutputString(37, Encoding = SupportedStringEncodingType.UTF8, ByteLength = 28)]
    [InputString(37, Encoding = SupportedStringEncodingType.UTF8, ByteLength = 28)]
    public string Name { get; set; } = "";
}
