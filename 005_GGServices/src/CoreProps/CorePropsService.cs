/*
 * Keeps a JSON core-properties file under the data path and mirrors every write to a file of the
 * same name under the legacy data path. It also caches the last object it loaded or wrote. All
 * reads and writes go through one lock. GetCoreProps loads the file once and then returns the
 * cache. Each update method re-reads the file from disk, sets one address field and hands the
 * result to WriteCoreProps, which replaces the cache and writes both files. On a failed read,
 * WriteGGAddress starts from an empty object, while the other two log an error and write nothing.
 */
using GG.Models.CoreProps;
using GG.Services.ApplicationConfiguration;
using SteelSeries.GG.Logging;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Text.Json;

namespace GG.Services.CoreProps;

public class CorePropsService : ICorePropsService
{
    private static readonly string s_corePropsFileName = "coreProps.json";
    private readonly ILogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly string _corePropsFile;
    private readonly string _legacyCorePropsFile;
    /// <summary>
    /// This is null until the first GetCoreProps call or the first write, and it is never cleared
    /// afterwards. Edits made to the file by anything else are therefore not seen by later
    /// GetCoreProps calls.
    /// </summary>
    private GG.Models.CoreProps.CoreProps? _cachedCoreProps;
    private readonly object _corePropsFileLock = new();

    public CorePropsService(IApplicationConfigurationService applicationConfigurationService, ILogger logger, IFileSystem fileSystem)
    {
        ArgumentNullException.ThrowIfNull(applicationConfigurationService);
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _corePropsFile = Path.Combine(applicationConfigurationService.DataPath, s_corePropsFileName);
        _legacyCorePropsFile = Path.Combine(applicationConfigurationService.LegacyDataPath, s_corePropsFileName);
    }

    public GG.Models.CoreProps.CoreProps GetCoreProps()
    {
        lock (_corePropsFileLock)
        {
            // A missing file, an unreadable file or a JSON null is cached as a default object, so
            // the read is not retried on later calls.
            if (_cachedCoreProps == null)
            {
                try
                {
                    var jsonString = _fileSystem.File.ReadAllText(_corePropsFile);
                    _cachedCoreProps = JsonSerializer.Deserialize<GG.Models.CoreProps.CoreProps>(jsonString) ?? new GG.Models.CoreProps.CoreProps();
                }
                catch (Exception e)
                {
                    _logger.Debug(e, "Unable to read coreProps.json, defaulting cached data");
                    _cachedCoreProps = new GG.Models.CoreProps.CoreProps();
                };
            }

            return _cachedCoreProps;
        }
    }

    public void WriteGGAddress(string ggAddress)
    {
        lock (_corePropsFileLock)
        {
            GG.Models.CoreProps.CoreProps? coreProps;
            // Any read or parse failure produces a fresh object that holds only the new address.
            // Writing it replaces every other field in both files.
            try
            {
                var jsonString = _fileSystem.File.ReadAllText(_corePropsFile);
                coreProps = JsonSerializer.Deserialize<GG.Models.CoreProps.CoreProps>(jsonString) ?? new GG.Models.CoreProps.CoreProps();
                coreProps.GGEncryptedAddress = ggAddress;
            }
            catch (Exception e)
            {
                _logger.Debug("Unable to write coreProps.json for GG addresses: " + e.Message + ". Overwriting and creating file from scratch with new addresses.");
                coreProps = new GG.Models.CoreProps.CoreProps() { GGEncryptedAddress = ggAddress };
            }

            WriteCoreProps(coreProps);
        }
    }

    public void UpdateGameSenseAddress(string gamesenseAddress)
    {
        lock (_corePropsFileLock)
        {
            GG.Models.CoreProps.CoreProps? coreProps = null;
            try
            {
                var jsonString = _fileSystem.File.ReadAllText(_corePropsFile);
                // A JSON null document deserializes to null here, and in that case nothing is
                // written and the cache is left as it was.
                coreProps = JsonSerializer.Deserialize<GG.Models.CoreProps.CoreProps>(jsonString);
                if (coreProps != null)
                {
                    coreProps.GGGamesenseAddress = gamesenseAddress;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to update coreProps.json for new GameSense address: " + e.Message);
                return;
            }
            
            if (coreProps != null)
            {
                WriteCoreProps(coreProps);
            }
        }
    }

    public void UpdateEngineEncryptedAddress(string engineEncryptedAddress)
    {
        lock (_corePropsFileLock)
        {
            GG.Models.CoreProps.CoreProps? coreProps;
            try
            {
                var jsonString = _fileSystem.File.ReadAllText(_corePropsFile);
                // Follows the same rules as the GameSense update: an exception logs and returns
                // early, and a null result skips the write.
                coreProps = JsonSerializer.Deserialize<GG.Models.CoreProps.CoreProps>(jsonString);
                if (coreProps != null)
                {
                    coreProps.EngineEncryptedAddress = engineEncryptedAddress;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Unable to update coreProps.json for new Engine encrypted address: " + e.Message);
                return;
            }

            if (coreProps != null)
            {
                WriteCoreProps(coreProps);
            }
        }
    }

    private void WriteCoreProps(GG.Models.CoreProps.CoreProps coreProps)
    {
        // Callers already hold this lock. C# lock is re-entrant on the same thread, so taking it
        // again here does not deadlock.
        lock (_corePropsFileLock)
        {
            // The cache is replaced before either file is written. If the main write throws, the
            // cache already holds the new values and the legacy file is not written.
            _cachedCoreProps = coreProps;
            var jsonString = JsonSerializer.Serialize(coreProps);
            _fileSystem.File.WriteAllText(_corePropsFile, jsonString);
            _fileSystem.File.WriteAllText(_legacyCorePropsFile, jsonString);
        }
    }
}
