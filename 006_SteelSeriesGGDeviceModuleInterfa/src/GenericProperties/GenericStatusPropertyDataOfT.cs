using System;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

/// <summary>
/// Base class for all generic status property data with generic supported type guard
/// </summary>
public abstract class GenericStatusPropertyData<T> : IGenericStatusPropertyData
    where T : Enum
{
    /// <summary>
    /// Ignored by System.Text.Json, so a serialized status property carries neither its key nor its
    /// supported type.
    /// </summary>
    [JsonIgnore]
    public GenericStatusPropertyKey Key { get; private set; }
    [JsonIgnore]
    public T SupportedType { get; private set; }

    /// <summary>
    /// Both values are fixed here, since the setters are private.
    /// </summary>
    protected GenericStatusPropertyData(GenericStatusPropertyKey key, T supportedType)
    {
        Key = key;
        SupportedType = supportedType;
    }

    public Enum GetStatusPropertyType() => SupportedType;
}
