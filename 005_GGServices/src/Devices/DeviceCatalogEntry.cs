namespace GG.Services.Devices;

/// <summary>
/// Represents a device from the device catalog that is to be synced to the GG database.
/// </summary>
public record DeviceCatalogEntry(string ModuleName, string ProductName, int? EngineId);
