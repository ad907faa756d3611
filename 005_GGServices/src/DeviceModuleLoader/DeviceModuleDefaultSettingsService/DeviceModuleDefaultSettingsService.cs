/*
 * Builds the default settings for a named device module. It finds the module in the manifest, gets
 * its local folder from the acquisition service and reads deviceSettingsDefaults.json from that
 * folder. The settings parser turns the file's two sections into a settings dictionary and a key
 * list. When the key list is non-empty, a module instance is loaded to read the current values of
 * those keys. A missing manifest entry, a module that is not yet acquired, or a defaults file that
 * cannot be found, read or deserialized yields DeviceModuleDefaultSettings.Empty. A failed read of
 * current values is logged, and the settings are still returned.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using GG.Services.DeviceModuleLoader.ModuleAcquisitionService;
using GG.Services.DeviceModuleLoader.ModuleInformationService;
using GG.Services.GenericProperties;
using System.Linq;
using GG.Models.Exceptions;

namespace GG.Services.DeviceModuleLoader.DeviceModuleDefaultSettingsService
{
    public class DeviceModuleDefaultSettingsService : IDeviceModuleDefaultSettingsService
    {
        /// <summary>
        /// The file is expected directly inside the module folder returned by AcquireModule; it is
        /// joined to that folder below.
        /// </summary>
        private const string DefaultsFileName = "deviceSettingsDefaults.json";

        private readonly IModuleInformationService _moduleInformationService;
        private readonly IModuleAcquisitionService _moduleAcquisitionService;
        private readonly IDeviceModuleLoader _moduleLoaderService;
        private readonly IFileSystem _fileSystem;
        private readonly IGenericPropertySettingsParser _genericPropertySettingsParser;
        private readonly SteelSeries.GG.Logging.ILogger _logger;

        public DeviceModuleDefaultSettingsService(
            IModuleInformationService moduleInformationService,
            IModuleAcquisitionService moduleAcquisitionService,
            IDeviceModuleLoader moduleLoaderService,
            IFileSystem fileSystem,
            IGenericPropertySettingsParser genericPropertySettingsParser,
            SteelSeries.GG.Logging.ILogger logger)
        {
            _moduleInformationService = moduleInformationService
                ?? throw new System.ArgumentNullException(nameof(moduleInformationService));
            _moduleAcquisitionService = moduleAcquisitionService
                ?? throw new System.ArgumentNullException(nameof(moduleAcquisitionService));
            _moduleLoaderService = moduleLoaderService
                ?? throw new System.ArgumentNullException(nameof(moduleLoaderService));
            _fileSystem = fileSystem ?? throw new System.ArgumentNullException(nameof(fileSystem));
            _genericPropertySettingsParser = genericPropertySettingsParser
                ?? throw new System.ArgumentNullException(nameof(genericPropertySettingsParser));
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        public async Task<DeviceModuleDefaultSettings> GetDefaultSettings(string moduleName)
        {
            // Exceptions thrown while fetching the manifest are not caught here and reach the
            // caller.
            var manifest = await _moduleInformationService.GetModulesManifest().ConfigureAwait(false);
            // The Id is compared to moduleName with string equality, so the match is
            // case-sensitive and the first matching entry wins.
            var moduleInfo = manifest.Modules.FirstOrDefault(m => m.Id == moduleName);

            if (moduleInfo == null)
            {
                _logger.Debug($"[DeviceModuleDefaultSettingsService] No manifest entry for module '{moduleName}'. Using empty defaults.");
                return DeviceModuleDefaultSettings.Empty;
            }

            string modulePath;
            try
            {
                // Only DeviceModuleNotFoundException counts as "not acquired yet". Any other
                // exception from acquisition propagates to the caller.
                modulePath = _moduleAcquisitionService.AcquireModule(moduleInfo);
            }
            catch (DeviceModuleNotFoundException e)
            {
                _logger.Debug(e, $"[DeviceModuleDefaultSettingsService] Module '{moduleName}' is not acquired locally yet. Using empty defaults.");
                return DeviceModuleDefaultSettings.Empty;
            }

            var defaultsFilePath = _fileSystem.Path.Combine(modulePath, DefaultsFileName);
            DefaultsFile? defaultsFile;
            try
            {
                var json = await _fileSystem.File.ReadAllTextAsync(defaultsFilePath).ConfigureAwait(false);
                // A JSON null document deserializes to a null DefaultsFile. The null-conditional
                // reads below then pass null text to the parser for both sections.
                defaultsFile = JsonSerializer.Deserialize<DefaultsFile>(json);
            }
            catch (System.Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                _logger.Warning(e, $"[DeviceModuleDefaultSettingsService] Failed to find defaults file for module '{moduleName}");
                return DeviceModuleDefaultSettings.Empty;
            }
            catch (System.Exception e) when (e is JsonException)
            {
                _logger.Warning(e, $"[DeviceModuleDefaultSettingsService] Failed to parse {DefaultsFileName} for module '{moduleName}'. Using empty defaults.");
                return DeviceModuleDefaultSettings.Empty;
            }
            catch (System.Exception e) when (e is PathTooLongException
                || e is System.ArgumentException
                || e is IOException
                || e is System.UnauthorizedAccessException
                || e is System.Security.SecurityException)
            {
                _logger.Warning(e, $"[DeviceModuleDefaultSettingsService] Failed to read defaults file for module {moduleName}");
                return DeviceModuleDefaultSettings.Empty;
            }
            catch (System.Exception e)
            {
                _logger.Warning(e, $"[DeviceModuleDefaultSettingsService] Unexpected exception trying to read and parse defaults file for module {moduleName}");
                return DeviceModuleDefaultSettings.Empty;
            }

            // GetRawText hands the parser the section's JSON text exactly as it appears in the
            // file. A property missing from the file reaches the parser as null.
            ICollection<SteelSeries.GG.DeviceModuleInterface.GenericProperties.GenericPropertyKey>? globalDeviceSettingsKeys = _genericPropertySettingsParser.ParseKeys(
                defaultsFile?.GlobalDeviceSettingsKeys?.GetRawText(),
                $"'{moduleName}' default global device settings keys");

            // GlobalDeviceSettingsCurrentValues starts as an empty collection. Callers therefore
            // get empty current values, not null, when there are no keys or when the live read
            // below fails.
            var defaultSettings = new DeviceModuleDefaultSettings
            {
                Settings = _genericPropertySettingsParser.Parse(
                    defaultsFile?.Settings?.GetRawText(),
                    $"'{moduleName}' default settings"),
                GlobalDeviceSettingsCurrentValues = [],
            };

            // Empty device defaults currently just gives a way to live load in the current
            // default settings for the connected device.
            if (globalDeviceSettingsKeys != null && globalDeviceSettingsKeys.Count > 0)
            {
                try
                {
                    // The using statement disposes the loaded module after the read. Read receives
                    // the keys as an array copied from the parsed collection.
                    using var module = _moduleLoaderService.GetModuleInstance(moduleName);
                    defaultSettings.GlobalDeviceSettingsCurrentValues = module.Object.Read(globalDeviceSettingsKeys.ToArray());
                }
                catch (System.Exception e)
                {
                    // The error is logged and swallowed. Because the assignment above never ran,
                    // the current values stay empty while Settings is still returned.
                    _logger.Error(e, $"[DeviceModuleDefaultSettingsService] Failed to read current global setting values for module '{moduleName}'");
                }
            }

            return defaultSettings;
        }

        /// <summary>
        /// Holds both sections as raw JsonElement values, so System.Text.Json only reads the file's
        /// outer structure and the settings parser interprets each section's content. A section
        /// missing from the file leaves its property null.
        /// </summary>
        private sealed class DefaultsFile
        {
            [JsonPropertyName("settings")]
            public JsonElement? Settings { get; init; }

            [JsonPropertyName("globalDeviceSettingsKeys")]
            public JsonElement? GlobalDeviceSettingsKeys { get; init; }
        }
    }
}
