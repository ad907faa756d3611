/*
 * Serves a device's configurations over HTTP as JSON. A GET on the route takes the device id from
 * the path and asks the injected configuration service for that device's configurations. Each one
 * is mapped field for field into a ConfigurationEntry by ToConfigurationEntry, and the entries are
 * returned in a ConfigurationsResult with a 200 response. The nested records only shape the
 * response body, and their JsonPropertyName attributes fix the camel-case names that clients see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GG.Models.Configurations;
using GG.Services.Configurations;
using Microsoft.AspNetCore.Mvc;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using System.Text.Json.Serialization;

namespace GG.API.Controllers;

[Route("/v1/devices/{deviceId}/configurations")]
public class ConfigurationsController : ControllerBase
{
    private readonly IConfigurationService _configurationService;

    public ConfigurationsController(
        IConfigurationService configurationService)
    {
        // Throwing here makes a missing service registration show up when the controller is built,
        // not as a null reference later inside a request.
        this._configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
    }

    [HttpGet]
    public IActionResult GetConfigurations(int deviceId)
    {
        IReadOnlyList<Configuration> configurations = _configurationService.GetConfigurationsForDevice(deviceId);

        // An empty list from the service still gives 200 with an empty configurations array, and
        // ToArray runs the mapping at once rather than leaving a lazy sequence in the result.
        return this.Ok(new ConfigurationsResult
        {
            Configurations = Enumerable.Select<Configuration, ConfigurationEntry>(
                configurations,
                ToConfigurationEntry).ToArray()
        });
    }

    /// <summary>
    /// Every ConfigurationEntry property is required, so this initializer must set all of them, and
    /// a property added to the record without an assignment here stops the build.
    /// </summary>
    static ConfigurationEntry ToConfigurationEntry(Configuration info) => new ConfigurationEntry
    {
        Id = info.Id,
        DeviceId = info.DeviceId,
        Name = info.Name,
        Active = info.Active,
        Settings = info.Settings,
        UndeployedSettings = info.UndeployedSettings,
        LastDeployed = info.LastDeployed,
        Mutable = info.Mutable,
        SyncConfig = info.SyncConfig,
        IsQuickSetAutoDeletionOk = info.IsQuickSetAutoDeletionOk,
        QuickSetAutoCreatedForProfile = info.QuickSetAutoCreatedForProfile,
    };

    public record ConfigurationsResult
    {
        [JsonPropertyName("configurations")]
        public required ConfigurationEntry[] Configurations { get; init; }
    }

    public record ConfigurationEntry
    {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("deviceId")]
        public required int DeviceId { get; init; }

        [JsonPropertyName("name")]
        public required string Name { get; init; }

        [JsonPropertyName("active")]
        public required bool Active { get; init; }

        [JsonPropertyName("settings")]
        public required Dictionary<GenericPropertyKey, IGenericPropertyData> Settings { get; init; }

        [JsonPropertyName("undeployedSettings")]
        public required Dictionary<GenericPropertyKey, IGenericPropertyData> UndeployedSettings { get; init; }

        [JsonPropertyName("lastDeployed")]
        public required bool LastDeployed { get; init; }

        [JsonPropertyName("mutable")]
        public required bool Mutable { get; init; }

        [JsonPropertyName("syncConfig")]
        public required bool SyncConfig { get; init; }

        [JsonPropertyName("isQuickSetAutoDeletionOk")]
        public required bool IsQuickSetAutoDeletionOk { get; init; }

        /// <summary>
        /// This is the one string member declared nullable, so an entry may carry null here while
        /// the other strings are non-nullable.
        /// </summary>
        [JsonPropertyName("quickSetAutoCreatedForProfile")]
        public required string? QuickSetAutoCreatedForProfile { get; init; }
    }
}
