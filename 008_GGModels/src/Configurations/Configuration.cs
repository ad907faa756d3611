/*
 * Holds a configuration's id, device number, name and state flags, plus two maps from generic
 * property key to property data. Settings and UndeployedSettings both start as empty dictionaries
 * rather than null, so callers can add entries without a null check.
 */
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace GG.Models.Configurations;

/// <summary>
/// A device configuration with its generic-property settings.
/// </summary>
public record Configuration
{
    public string Id { get; set; } = string.Empty;
    public int DeviceId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Active { get; set; }
    public bool LastDeployed { get; set; }
    public bool Mutable { get; set; }
    public bool SyncConfig { get; set; }
    public bool IsQuickSetAutoDeletionOk { get; set; }
    public string? QuickSetAutoCreatedForProfile { get; set; }
    public Dictionary<GenericPropertyKey, IGenericPropertyData> Settings { get; set; } = [];
    public Dictionary<GenericPropertyKey, IGenericPropertyData> UndeployedSettings { get; set; } = [];
}
