/*
 * Carries the connection data for a device-connected event in one property that only the
 * constructor sets.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class DeviceConnectedEventArgs
{
    public IDeviceConnectedData Data { get; private set; }

    public DeviceConnectedEventArgs(IDeviceConnectedData data)
    {
        this.Data = data;
    }
}
