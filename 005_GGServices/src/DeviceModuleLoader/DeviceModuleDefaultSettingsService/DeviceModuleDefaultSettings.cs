using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace GG.Services.DeviceModuleLoader.DeviceModuleDefaultSettingsService;

/// <summary>
///     Default settings for a device module.
/// </summary>
public record DeviceModuleDefaultSettings
{
    /// <summary>
    ///     Gets an empty instance reused wherever no settings are set, to avoid allocating a new one.
    /// </summary>
    public static readonly DeviceModuleDefaultSettings Empty = new()
    {
        Settings = new Dictionary<GenericPropertyKey, IGenericPropertyData>(),
        GlobalDeviceSettingsCurrentValues = new Dictionary<GenericPropertyKey, IGenericPropertyData>()
    };

    /// <summary>
    ///     Gets the default set of settings passed to the device module when initializing a device.
    /// </summary>
    public required Dictionary<GenericPropertyKey, IGenericPropertyData> Settings { get; init; }

    /// <summary>
    ///     Gets or sets the current values of global device settings.
    /// </summary>
    public Dictionary<GenericPropertyKey, IGenericPropertyData> GlobalDeviceSettingsCurrentValues { get; set; } = new();
}
