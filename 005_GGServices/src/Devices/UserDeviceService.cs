using GG.Database.Entities;
using GG.Models.Devices;
using Device = GG.Models.Devices.Device;

namespace GG.Services.Devices;

/// <inheritdoc />
public class UserDeviceService : IUserDeviceService
{
    private readonly IUserDeviceRepository _userDeviceRepository;
    private readonly IDeviceRepository _deviceRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserDeviceService" /> class.
    /// </summary>
    /// <param name="userDeviceRepository">The repository for accessing user-device associations.</param>
    /// <param name="deviceRepository">The repository for accessing device catalog information.</param>
    /// <exception cref="ArgumentNullException">Thrown when a required dependency is null.</exception>
    public UserDeviceService(
        IUserDeviceRepository userDeviceRepository,
        IDeviceRepository deviceRepository)
    {
        _userDeviceRepository = userDeviceRepository ?? throw new ArgumentNullException(nameof(userDeviceRepository));
        _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
    }

    /// <inheritdoc />
    public IReadOnlyList<Device> GetDevices()
    {
        IEnumerable<UserDevice> userDevices = _userDeviceRepository.GetAll();
        // ToDictionary needs unique device Ids, which holds as long as Id is the catalog key.
        // Loading the whole catalog once avoids a lookup per user device.
        Dictionary<int, Database.Entities.Device> devicesById = _deviceRepository.GetAll().ToDictionary(d => d.Id);

        var devices = new List<Device>();
        foreach (UserDevice userDevice in userDevices)
        {
            // A user device is dropped when its catalog row is missing, when the catalog row is
            // hidden, or when the user hid it. Either Hidden flag alone removes it. For example, a
            // device visible in the catalog but hidden by the user is not returned.
            if (devicesById.TryGetValue(userDevice.DeviceId, out Database.Entities.Device? device)
                && device.Hidden == false
                && userDevice.Hidden == false)
            {
                devices.Add(ToDevice(device, userDevice));
            }
        }

        return devices;
    }

    /// <inheritdoc />
    public bool AddDevice(int deviceId, DateTimeOffset connectedAt)
    {
        return _userDeviceRepository.AddDevice(deviceId, connectedAt);
    }

    /// <summary>
    /// Converts a <see cref="Database.Entities.Device" /> and <see cref="UserDevice" /> entity to a <see cref="Device" /> model.
    /// </summary>
    /// <param name="device">The database entity to convert.</param>
    /// <param name="userDevice">The user-device association to include in the model.</param>
    /// <returns>A <see cref="Device" /> model with data from the entities.</returns>
    private static Device ToDevice(Database.Entities.Device device, UserDevice userDevice)
    {
        // Connection state and names come from the catalog row, while visibility and first-use
        // details come from the user's record. Because hidden records are filtered out first,
        // Hidden is always false here.
        return new Device
        {
            ModuleName = device.ModuleName,
            ProductName = device.ProductName,
            Connected = device.Connected,
            Hidden = userDevice.Hidden,
            OptimizedFor = userDevice.OptimizedFor,
            FirstPlugin = userDevice.FirstPlugin,
            FirstConnectionTime = userDevice.FirstConnectionTime
        };
    }
}
