/*
 * Version-1 payload for a device-ready event, naming the device, with Version set to 1 by the
 * public constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public record DeviceReadyDataV1 : IDeviceReadyData
{
    public required string DeviceName { get; set; }

    public int Version { get; internal init; }

    public DeviceReadyDataV1()
    {
        Version = 1;
    }

    /// <summary>
    /// Record copy constructor behind with-expressions; it assigns DeviceName itself, so
    /// SetsRequiredMembers frees callers from setting it.
    /// </summary>
    [SetsRequiredMembers]
    protected DeviceReadyDataV1(DeviceReadyDataV1 original)
    {
        DeviceName = original.DeviceName;
        Version = original.Version;
    }
}
