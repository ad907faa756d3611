/*
 * Reads a device's configurations for the current user from the repository and maps each database
 * entity to a model, parsing its two settings blobs. The result is a read-only view over a new
 * list, so callers cannot add to it.
 */
using GG.Services.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GG.Services.Configurations;

/// <summary>
/// Service for managing device configurations
/// </summary>
public class ConfigurationService : IConfigurationService
{
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IUserService               _userService;
    private readonly GenericProperties.IGenericPropertySettingsParser _genericPropertySettingsParser;

    /// <summary>
    /// All three dependencies are required, so a null argument throws here.
    /// </summary>
    public ConfigurationService(IConfigurationRepository configurationRepository, IUserService userService, GenericProperties.IGenericPropertySettingsParser genericPropertySettingsParser)
    {
        _configurationRepository        = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _userService                    = userService ?? throw new ArgumentNullException(nameof(userService));
        _genericPropertySettingsParser  = genericPropertySettingsParser ?? throw new ArgumentNullException(nameof(genericPropertySettingsParser));
    }

    /// <summary>
    /// Gets all the configuration for a device
    /// </summary>
    /// <param name="deviceId">the id of the device which owns the configurations</param>
    /// <returns>the device configurations</returns>
    public IReadOnlyList<GG.Models.Configurations.Configuration> GetConfigurationsForDevice(int deviceId)
    {
        var configurations = new List<GG.Models.Configurations.Configuration>();
        // Entities are filtered by both the device id and the current user's id, and the user is
        // looked up once per call. An empty repository result gives an empty list.
        configurations.AddRange(_configurationRepository.GetAllForDevice(deviceId, _userService.GetCurrentUser().Id).Select(ToConfiguration));

        // AsReadOnly wraps the list rather than copying it, and the list is local, so no other
        // code holds a writable reference.
        return configurations.AsReadOnly();
    }

    /// <summary>
    /// Scalar fields are copied one to one. Settings and UndeployedSettings are both parsed, and
    /// both pass the same label string to the parser.
    /// </summary>
    private GG.Models.Configurations.Configuration ToConfiguration(GG.Database.Entities.Configuration entity)
    {
        return new GG.Models.Configurations.Configuration
        {
            Id                              = entity.Id,
            DeviceId                        = entity.DeviceId,
            Name                            = entity.Name,
            Active                          = entity.Active,
            Settings                        = _genericPropertySettingsParser.Parse(entity.Settings, "configuration settings"),
            UndeployedSettings              = _genericPropertySettingsParser.Parse(entity.UndeployedSettings, "configuration settings"),
            LastDeployed                    = entity.LastDeployed,
            Mutable                         = entity.Mutable,
            SyncConfig                      = entity.SyncConfig,
            IsQuickSetAutoDeletionOk        = entity.IsQuickSetAutoDeletionOk,
            QuickSetAutoCreatedForProfile   = entity.QuickSetAutoCreatedForProfile,
        };
    }
}
