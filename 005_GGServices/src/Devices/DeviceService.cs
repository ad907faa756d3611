using GG.Models.Devices;
using GG.Services.DeviceModuleLoader;
using GG.Services.DeviceModuleLoader.ModuleInformationService;
using GG.Services.GlobalDeviceSettings;
using SteelSeries.GG.Logging;

namespace GG.Services.Devices;

/// <summary>
/// Provides device services.
/// </summary>
public class DeviceService : IDeviceService
{
    private readonly IDeviceRepository _deviceRepository;
    private readonly IUserDeviceService _userDeviceService;
    private readonly IModuleInformationService _moduleInformationService;
    private readonly IGlobalDeviceSettingsService _globalDeviceSettingsService;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceService" /> class.
    /// </summary>
    /// <param name="deviceRepository">Repository for device catalog operations.</param>
    /// <param name="userDeviceService">Service for user-device association management.</param>
    /// <param name="deviceModuleLoader">The device module loader used to monitor device connection events.</param>
    /// <param name="moduleInformationService">Service for retrieving module metadata from the product catalog.</param>
    /// <param name="globalDeviceSettingsService">The service used to store and retrieve global device settings.</param>
    /// <param name="timeProvider">Provides the current time.</param>
    /// <param name="logger">Logger.</param>
    public DeviceService(
        IDeviceRepository deviceRepository,
        IUserDeviceService userDeviceService,
        IDeviceModuleLoader deviceModuleLoader,
        IModuleInformationService moduleInformationService,
        IGlobalDeviceSettingsService globalDeviceSettingsService,
        TimeProvider timeProvider,
        ILogger logger)
    {
        _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
        _userDeviceService = userDeviceService ?? throw new ArgumentNullException(nameof(userDeviceService));
        // The loader is only needed to subscribe to its events below, so it is checked but not
        // stored.
        ArgumentNullException.ThrowIfNull(deviceModuleLoader);
        _moduleInformationService = moduleInformationService ?? throw new ArgumentNullException(nameof(moduleInformationService));
        _globalDeviceSettingsService = globalDeviceSettingsService ?? throw new ArgumentNullException(nameof(globalDeviceSettingsService));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Subscribing here means events are handled from construction on, and the handlers stay
        // attached for the loader's lifetime because nothing unsubscribes.
        deviceModuleLoader.ModuleDeviceConnected += OnModuleDeviceConnected;
        deviceModuleLoader.ModuleDeviceDisconnected += OnModuleDeviceDisconnected;
    }

    /// <inheritdoc />
    public IReadOnlyList<Device> GetDevices()
    {
        // ToDictionary throws if two user devices share a module name, so a duplicate module name
        // in the user's list makes GetDevices fail instead of picking one.
        Dictionary<string, Device> userDevicesByModuleName = GetUserDevices()
            .Where(d => d.ModuleName != null)
            .ToDictionary(d => d.ModuleName!);

        List<Device> devices = [];

        // Catalog entries the user owns are replaced by the user's view, so OptimizedFor,
        // FirstPlugin and FirstConnectionTime come from the user record. Any other entry falls
        // back to catalog data with default user fields. Hidden user devices are already filtered
        // out, so their catalog entry shows with the catalog's own Hidden flag.
        devices.AddRange(_deviceRepository.GetAll().Select(entity =>
            entity.ModuleName != null && userDevicesByModuleName.TryGetValue(entity.ModuleName, out Device? userDevice)
                ? userDevice
                : ToDevice(entity)));

        return devices;
    }

    /// <inheritdoc />
    public IReadOnlyList<Device> GetUserDevices()
    {
        return _userDeviceService.GetDevices();
    }

    /// <inheritdoc />
    public IReadOnlyList<Device> GetConnectedDevices()
    {
        List<Device> devices = [];

        devices.AddRange(_deviceRepository.GetConnected().Select(ToDevice));

        return devices;
    }

    /// <summary>
    /// Syncs the device catalog to the database based on the device catalog available in the module manifest.
    /// </summary>
    public async Task SyncDeviceCatalogFromManifest()
    {
        ModulesManifest manifest = await _moduleInformationService.GetModulesManifest().ConfigureAwait(false);

        // EngineId may be null; the module Id becomes the catalog's module name.
        List<DeviceCatalogEntry> catalogEntries = manifest.Modules
            .Select(m => new DeviceCatalogEntry(m.Id, m.ProductName, m.EngineId))
            .ToList();

        _logger.Debug($"[DeviceService] Syncing device catalog with {catalogEntries.Count} module(s) from manifest.");

        _deviceRepository.SyncCatalog(catalogEntries);
    }

    private void OnModuleDeviceConnected(object? sender, ModuleDeviceConnectedEventArgs e)
    {
        _logger.Debug($"[DeviceService] Recording device module connection: '{e.ProductName}'.");

        // The time is captured before any database work, so the first connection time records when
        // the event was handled, not when the insert finished.
        var now = _timeProvider.GetUtcNow();

        // Update db with connection details.
        Database.Entities.Device? device = _deviceRepository.DeviceConnected(e.ModuleId, e.ProductName, e.DeviceInterface.CombinedVidPid);

        // A connected module with no catalog row is only logged; no user link or settings read
        // happens until the catalog sync adds it.
        if (device == null)
        {
            _logger.Warning($"[DeviceService] No devices catalog entry found for module '{e.ModuleId}'. Skipping connection recording.");
            return;
        }

        // Add an entry to the user's devices if it doesn't already exist.
        bool alreadyExisted = _userDeviceService.AddDevice(device.Id, now);

        _logger.Debug(alreadyExisted
            ? $"[DeviceService] Device '{e.ProductName}' was already associated with the current user."
            : $"[DeviceService] Device '{e.ProductName}' newly associated with the current user.");

        // Retrieve all global settings from device and store to db.
        _globalDeviceSettingsService.ReadInitialValuesForDevice(device.Id, e.ModuleId);
    }

    private void OnModuleDeviceDisconnected(object? sender, ModuleDeviceDisconnectedEventArgs e)
    {
        _logger.Debug($"[DeviceService] Recording device module disconnection for module '{e.ModuleId}'.");
        _deviceRepository.RecordDisconnected(e.ModuleId);
    }

    /// <summary>
    /// Converts a database <see cref="Database.Entities.Device" /> entity to a <see cref="Device" /> model.
    /// </summary>
    /// <param name="entity">The database entity to convert.</param>
    /// <returns>A <see cref="Device" /> model with data from the entity.</returns>
    private static Device ToDevice(Database.Entities.Device entity)
    {
        // Catalog-only devices have no user record, so the user fields get neutral defaults and
        // FirstPlugin is false.
        return new Device
        {
            ModuleName = entity.ModuleName,
            ProductName = entity.ProductName,
            Connected = entity.Connected,
            Hidden = entity.Hidden,
            OptimizedFor = default,
            FirstPlugin = false,
            FirstConnectionTime = default
        };
    }
}
