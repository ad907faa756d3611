using System.Text.Json.Serialization;

namespace GG.Services.DeviceModuleLoader;

/// <summary>
///     Root structure of <c>device-modules.json</c>.
/// </summary>
public class ModulesManifest
{
    /// <summary>
    ///     Gets the version of the manifest schema.
    /// </summary>
    [JsonPropertyName("manifestVersion")]
    public string ManifestVersion { get; init; } = string.Empty;

    /// <summary>
    ///     Gets the list of modules described by the manifest.
    /// </summary>
    [JsonPropertyName("modules")]
    public IReadOnlyList<ModuleInfo> Modules { get; init; } = [];
}

/// <summary>
///     Describes a single device module as listed in <c>device-modules.json</c>.
/// </summary>
public class ModuleInfo
{
    /// <summary>
    ///     Gets the unique identifier of the module. Also used as the on-disk folder name.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    /// <summary>
    ///     Gets the semver-compatible version of the module.
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    /// <summary>
    ///     Gets the marketing name of the device.
    /// </summary>
    [JsonPropertyName("productName")]
    public required string ProductName { get; init; }

    /// <summary>
    ///     Gets the engine UID of the device, when known.
    /// </summary>
    [JsonPropertyName("engineId")]
    public int? EngineId { get; init; }

    /// <summary>
    ///     Gets the device interfaces this module is capable of driving.
    /// </summary>
    [JsonPropertyName("supportedDeviceInterfaces")]
    public IReadOnlyList<DeviceInterfaceInfo> SupportedDeviceInterfaces { get; init; } = [];

    /// <summary>
    ///     Gets the minimum GG.DeviceIO engine version required by the module.
    /// </summary>
    [JsonPropertyName("minimumIOVersion")]
    public string MinimumIOVersion { get; init; } = string.Empty;

    /// <summary>
    ///     Gets the minimum GG version required by the module.
    /// </summary>
    [JsonPropertyName("minimumGGVersion")]
    public string MinimumGGVersion { get; init; } = string.Empty;
}

/// <summary>
///     Describes a single device interface supported by a device module, as recorded in
///     <c>device-modules.json</c>: the vendor ID, product ID, HID usage and usage page, and the
///     USB interface number when known.
/// </summary>
public class DeviceInterfaceInfo
{
    /// <summary>
    ///     Gets the USB vendor ID of the device.
    /// </summary>
    [JsonPropertyName("vid")]
    public ushort Vid { get; init; }

    /// <summary>
    ///     Gets the USB product ID of the device.
    /// </summary>
    [JsonPropertyName("pid")]
    public ushort Pid { get; init; }

    /// <summary>
    ///     Computed from VID and PID.
    /// </summary>
    [JsonIgnore]
    public int CombinedVidPid => (Vid << 16) | Pid;

    /// <summary>
    ///     Gets the HID usage.
    /// </summary>
    [JsonPropertyName("usage")]
    public ushort Usage { get; init; }

    /// <summary>
    ///     Gets the HID usage page.
    /// </summary>
    [JsonPropertyName("usagePage")]
    public ushort UsagePage { get; init; }

    /// <summary>
    ///     Gets the USB interface number this entry identifies, when known.
    /// </summary>
    /// <remarks>
    ///     May be <see langword="null" /> if unknown.
    /// </remarks>
    [JsonPropertyName("interfaceNum")]
    public int? InterfaceNum { get; init; }
}
