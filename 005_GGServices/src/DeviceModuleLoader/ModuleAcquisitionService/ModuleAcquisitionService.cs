/*
 * Maps a manifest entry to its unpacked module folder at InstallPath/devices/Id/Version. It
 * returns that path only when the directory exists and otherwise throws
 * DeviceModuleNotFoundException. All path and directory access goes through the injected
 * IFileSystem.
 */
using System.IO.Abstractions;
using GG.Models.Exceptions;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.DeviceModuleLoader.ModuleAcquisitionService;

/// <summary>
///     Locates the unpacked module folder for a <see cref="ModuleInfo" />.
/// </summary>
public class ModuleAcquisitionService : IModuleAcquisitionService
{
    private const string DevicesFolderName = "devices";

    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;

    public ModuleAcquisitionService(IFileSystem fileSystem,
        IApplicationConfigurationService applicationConfigurationService)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService
                                           ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
    }

    /// <inheritdoc />
    public string AcquireModule(ModuleInfo moduleInfo)
    {
        // For example, Id "abc" and Version "1.2.0" give InstallPath/devices/abc/1.2.0, so each
        // version of a module has its own folder.
        string moduleFolderPath = _fileSystem.Path.Combine(
            _applicationConfigurationService.InstallPath,
            DevicesFolderName,
            moduleInfo.Id,
            moduleInfo.Version);

        if (_fileSystem.Directory.Exists(moduleFolderPath))
        {
            return moduleFolderPath;
        }

        // The message carries both the module ID and the probed path.
        throw new DeviceModuleNotFoundException($"Device module '{moduleInfo.Id}' was not found at '{moduleFolderPath}'.");
    }
}
