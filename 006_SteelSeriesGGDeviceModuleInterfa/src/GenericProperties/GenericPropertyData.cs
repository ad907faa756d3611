using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

/// <summary>
/// Base for a keyed property. Only Type reaches JSON, as "type", while Key is ignored there.
/// </summary>
public abstract record GenericPropertyData<TKey, TEnum> : IGenericPropertyData
    where TKey : GenericPropertyKey
    where TEnum : Enum
{
    /// <summary>
    /// The type of the generic property
    /// </summary>
    [JsonPropertyName("type")]
    public TEnum Type { get; private set; }
    
    /// <summary>
    /// The identifying key, a compound of the GenericProperty identifier and a specific sub-key that identifies the device
    /// element to which it refers
    /// </summary>
    [JsonIgnore]
    public TKey Key { get; private set; }

    /// <summary>
    /// Key and Type are assigned only in this type, because their setters are private and a
    /// with-expression cannot change them.
    /// </summary>
    protected GenericPropertyData(TKey key, TEnum type)
    {
        Key = key;
        Type = type;
    }

    /// <inheritdoc/>
    public Enum GetPropertyType()
    {
        return Type;
    }

    /// <inheritdoc/>
    public abstract GenericPropertyData<TKey, TEnum> ShallowCopy();
}
