/*
 * Carries the disconnection data for a device-disconnected event in one property that only the
 * constructor sets.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class DeviceDisconnectedEventArgs
{
    public IDeviceDisconnectedData Data { get; private set; }

    public DeviceDisconnectedEventArgs(IDeviceDisconnectedData data)
    {
        this.Data = data;
    }
}
