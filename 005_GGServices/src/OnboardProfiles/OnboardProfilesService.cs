/*
 * Turns onboard-profile reports raised by the device module loader into stored per-profile
 * settings. The constructor subscribes to ModuleOnboardProfilesReady and does not keep the loader.
 * Each event is checked for the V1 payload and matched to a device by module name. Every slot that
 * carries a non-empty profile GUID is then upserted under that GUID, the device's Id and the
 * current user's Id. Payloads of other versions, modules with no known device, and unconfigured
 * slots are logged and skipped.
 */
using System;
using System.Linq;
using GG.Services.Configurations;
using GG.Services.DeviceModuleLoader;
using GG.Services.Devices;
using GG.Services.SubApps;
using GG.Services.Users;
using SteelSeries.GG.DeviceModuleInterface.EventArguments;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileGuid;
using SteelSeries.GG.Logging;

namespace GG.Services.OnboardProfiles;

/// <summary>
/// Receives <see cref="OnboardProfilesReadyDataV1"/> payloads from device modules and stores
/// the settings of each configured onboard profile slot for the matching device.
/// </summary>
public class OnboardProfilesService : IOnboardProfilesService
{
    readonly IDeviceRepository _deviceRepository;
    readonly IConfigurationRepository _configurationRepository;
    readonly IUserService _userService;
    readonly ILogger _logger;

    public OnboardProfilesService(
        IDeviceModuleLoader deviceModuleLoader,
        IDeviceRepository deviceRepository,
        IConfigurationRepository configurationRepository,
        IUserService userService,
        ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(deviceModuleLoader);
        _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        deviceModuleLoader.ModuleOnboardProfilesReady += OnModuleOnboardProfilesReady;
    }

    void OnModuleOnboardProfilesReady(object? sender, ModuleOnboardProfilesReadyEventArgs e)
    {
        _logger.Debug($"[OnboardProfilesService] Received OnboardProfilesReady for module '{e.ModuleId}'.");

        // Only OnboardProfilesReadyDataV1 is handled. Any other Data type, including null, ends
        // the handler without storing anything.
        if (e.Data is not OnboardProfilesReadyDataV1 onboardData)
        {
            _logger.Error($"[OnboardProfilesService] Unsupported OnboardProfilesReady data version for module '{e.ModuleId}'. Skipping.");
            return;
        }

        // FirstOrDefault means that if several devices report the same ModuleName, only the first
        // one the repository returns receives the slots' settings.
        var device = _deviceRepository.GetAll().FirstOrDefault(d => d.ModuleName == e.ModuleId);
        if (device == null)
        {
            _logger.Debug($"[OnboardProfilesService] No known device for module '{e.ModuleId}'. Skipping onboard profiles.");
            return;
        }

        // The user is read once per event, before any slot is checked, so all slots in one payload
        // are stored for the same user.
        var userId = _userService.GetCurrentUser().Id;
        // TryGetProfileGuidProperty sets it anew for each slot.
        ProfileGuidProperty? profileGuidProperty;

        foreach (var profile in onboardData.Profiles)
        {
            // A property holding Guid.Empty counts as unconfigured, the same as having no
            // ProfileGuid property at all.
            if (!ProfileGuidPropertyFetcher.TryGetProfileGuidProperty(profile.Properties, out profileGuidProperty) || profileGuidProperty.Guid == Guid.Empty)
            {
                _logger.Debug($"[OnboardProfilesService] Onboard profile slot {profile.SlotId} for module '{e.ModuleId}' is empty or unconfigured. Skipping.");
                continue;
            }

            _logger.Debug($"[OnboardProfilesService] Upserting configuration for profile '{profileGuidProperty.Guid}', slot {profile.SlotId}, device ID {device.Id}.");
            // The GUID's default string form is the profile key, and the slot's whole Properties
            // collection is passed as the settings.
            _configurationRepository.UpsertProfileSettings(
                profileGuidProperty.Guid.ToString(),
                device.Id,
                userId,
                profile.Properties);
        }
    }
}
