using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.KeyBindings;

/// <summary>
/// Interface for all button mapping.
/// </summary>
[JsonConverter(typeof(MappingJsonConverter))]
public interface IMapping
{
    /// <summary>
    /// The converter on this interface is applied wherever IMapping is serialized, and this value
    /// is what tells one mapping kind from another.
    /// </summary>
    MappingTypes Type { get; }
}
