/*
 * Loads device-modules.json from the install folder and keeps the loading task, so later callers
 * share one read until ClearCache drops it. GetModulesManifest starts LoadModulesManifest on first
 * use and returns that same task afterwards. Deserialization uses shared static options that
 * register UShortFlexibleConverter for ushort fields.
 */
using System.IO.Abstractions;
using System.Text.Json;
using GG.Services.ApplicationConfiguration;
using GG.Services.Utilities.JsonConverters;
using SteelSeries.GG.Logging;

namespace GG.Services.DeviceModuleLoader.ModuleInformationService;

/// <summary>
///     Provides access to the device module information shipped with GG, as listed in
///     <c>device-modules.json</c> in the install folder.
/// </summary>
public class ModuleInformationService : IModuleInformationService
{
    private const string ManifestFileName = "device-modules.json";

    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    /// <summary>
    ///     The JSON deserializer options used to parse the modules manifest.
    /// </summary>
    private static readonly JsonSerializerOptions s_modulesManifestJsonOptions = new()
    {
        Converters = { new UShortFlexibleConverter() }
    };

    /// <summary>
    /// Holds the task rather than its result, so callers that arrive while a read is still running
    /// await the same load. A faulted task also stays here until ClearCache is called.
    /// </summary>
    private Task<ModulesManifest>? _cachedManifest;

    public ModuleInformationService(ILogger logger, IFileSystem fileSystem,
        IApplicationConfigurationService applicationConfigurationService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService ??
                                           throw new ArgumentNullException(nameof(applicationConfigurationService));
    }

    /// <inheritdoc />
    public Task<ModulesManifest> GetModulesManifest()
    {
        try
        {
            _cachedManifest ??= LoadModulesManifest();
        }
        catch (InvalidOperationException e)
        {
            _logger.Debug("Failed to load the modules manifest.", e);
            return Task.FromResult(new ModulesManifest());
        }

        return _cachedManifest;
    }

    /// <inheritdoc />
    public void ClearCache()
    {
        // The next GetModulesManifest call starts a fresh read of the file. Tasks already handed
        // out keep their own outcome.
        _cachedManifest = null;
    }

    /// <summary>
    ///     Reads and deserializes the modules manifest file into memory.
    /// </summary>
    private async Task<ModulesManifest> LoadModulesManifest()
    {
        string manifestFilePath = _fileSystem.Path.Combine(_applicationConfigurationService.InstallPath, ManifestFileName);
        string json = await _fileSystem.File.ReadAllTextAsync(manifestFilePath);
        // Deserialize returns null when the file holds the JSON literal null. That case becomes an
        // InvalidOperationException, which, like any read or parse failure, surfaces when the
        // returned task is awaited.
        return JsonSerializer.Deserialize<ModulesManifest>(json, s_modulesManifestJsonOptions)
               ?? throw new InvalidOperationException(
                   $"Failed to deserialize {ManifestFileName}.");
    }
}
