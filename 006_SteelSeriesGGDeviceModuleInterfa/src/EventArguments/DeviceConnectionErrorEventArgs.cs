namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

/// <summary>
/// Wraps the data of a connection error event. Data is only assigned by the constructor.
/// </summary>
public class DeviceConnectionErrorEventArgs
{
    /// <summary>
    /// Data about the device connection error.
    /// </summary>
    public IDeviceConnectionErrorData Data { get; private set; }

    public DeviceConnectionErrorEventArgs(IDeviceConnectionErrorData data)
    {
        this.Data = data;
    }
}
