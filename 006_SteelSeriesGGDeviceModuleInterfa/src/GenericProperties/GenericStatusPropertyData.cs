using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

/// <summary>
/// Unlike GenericPropertyData, Key and Type are init-only, so a with-expression can copy this
/// record with a different key or type.
/// </summary>
public abstract record GenericStatusPropertyData<TKey, TEnum> : IGenericStatusPropertyData
    where TKey : GenericStatusPropertyKey
    where TEnum : Enum
{
    /// <summary>
    /// The type of the generic property
    /// </summary>
    [JsonPropertyName("type")]
    public TEnum Type { get; init; }
    
    /// <summary>
    /// The identifying key, a compound of the GenericStatusProperty identifier and a specific sub-key that identifies the device
    /// element to which it refers
    /// </summary>
    [JsonIgnore]
    public TKey Key { get; init; }

    protected GenericStatusPropertyData(TKey key, TEnum type)
    {
        Key = key;
        Type = type;
    }

    /// <inheritdoc/>
    public Enum GetStatusPropertyType()
    {
        return Type;
    }

    /// <inheritdoc/>
    public abstract GenericStatusPropertyData<TKey, TEnum> ShallowCopy();
}
