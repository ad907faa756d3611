/*
 * Fills a device's global settings with its module's defaults when the device has none, and leaves
 * existing settings untouched. A first read-only check avoids loading defaults when they are not
 * needed. Otherwise it fetches the module's defaults, serializes their current values to JSON and
 * hands them to the repository's guarded insert. Both outcomes are logged at debug level.
 */
using GG.Services.DeviceModuleLoader.DeviceModuleDefaultSettingsService;
using GG.Services.GenericProperties;
using SteelSeries.GG.Logging;
using System;

namespace GG.Services.GlobalDeviceSettings;

public class GlobalDeviceSettingsService : IGlobalDeviceSettingsService
{
    private readonly IGlobalDeviceSettingsRepository _globalDeviceSettingsRepository;
    private readonly IDeviceModuleDefaultSettingsService _deviceModuleDefaultSettingsService;
    private readonly IGenericPropertySettingsParser _genericPropertySettingsParser;
    private readonly ILogger _logger;

    public GlobalDeviceSettingsService(
        IGlobalDeviceSettingsRepository globalDeviceSettingsRepository,
        IDeviceModuleDefaultSettingsService deviceModuleDefaultSettingsService,
        IGenericPropertySettingsParser genericPropertySettingsParser,
        ILogger logger)
    {
        _globalDeviceSettingsRepository = globalDeviceSettingsRepository ?? throw new ArgumentNullException(nameof(globalDeviceSettingsRepository));
        _deviceModuleDefaultSettingsService = deviceModuleDefaultSettingsService ?? throw new ArgumentNullException(nameof(deviceModuleDefaultSettingsService));
        _genericPropertySettingsParser = genericPropertySettingsParser ?? throw new ArgumentNullException(nameof(genericPropertySettingsParser));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void ReadInitialValuesForDevice(int deviceId, string moduleName)
    {
        // This cheap read-only check skips loading and serializing defaults when settings are
        // already stored.
        if (_globalDeviceSettingsRepository.ExistsForDevice(deviceId))
        {
            _logger.Debug($"[GlobalDeviceSettingsService] Global device settings already exist for device {deviceId}; leaving as-is.");
            return;
        }

        // Blocks the calling thread until the asynchronous defaults lookup finishes, because this
        // method is synchronous.
        var defaults = _deviceModuleDefaultSettingsService.GetDefaultSettings(moduleName).GetAwaiter().GetResult();
        var json = _genericPropertySettingsParser.Serialize(defaults.GlobalDeviceSettingsCurrentValues);
        // The repository checks again inside its transaction, since another caller may have added
        // the row after the check above. A true result means that happened and nothing was
        // written.
        var alreadyExisted = _globalDeviceSettingsRepository.InsertDefaultsIfMissing(deviceId, json);
        _logger.Debug(alreadyExisted
            ? $"[GlobalDeviceSettingsService] Global device settings already exist for device {deviceId}; leaving as-is."
            : $"[GlobalDeviceSettingsService] Seeded default global device settings for device {deviceId} from module '{moduleName}'.");
    }
}
