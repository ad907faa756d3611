using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

public static class ExtensionMethods
{
    /// <summary>
    /// Tries to retrieve a specific generic property using a specific key and using the actual type of the resulting enum
    /// </summary>
    /// <param name="dict">Reference to the full list of generic property data</param>
    /// <param name="key">Specific key of the property</param>
    /// <param name="status">The resulting status property casts to the specified type as necessary</param>
    /// <typeparam name="TFinalType">The specific GenericStatusPropertyData object the retrieved property should correspond to</typeparam>
    /// <typeparam name="TKey">Specific GenericStatusPropertyKey object the GenericStatusPropertyData object should correspond to</typeparam>
    /// <typeparam name="TEnum">Generic value for contained enum of the status property data</typeparam>
    public static bool TryGetStatusProperty<TFinalType, TKey, TEnum>(this Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> dict, TKey key, [NotNullWhen(true)] out TFinalType? status)
        where TFinalType : GenericStatusPropertyData<TKey, TEnum>, IGenericStatusPropertyData
        where TKey : GenericStatusPropertyKey
        where TEnum : Enum
    {
        // Reset first so that every false return leaves status null, as NotNullWhen(true)
        // promises.
        status = null;
        
        // Keys are records, so lookup matches on runtime key type and Identifier, not on
        // reference.
        if (!dict.TryGetValue(key, out var result))
        {
            return false;
        }

        // An entry of another concrete type gives false instead of throwing, because as yields
        // null.
        status = result as TFinalType;

        return status is not null;
    }

    /// <summary>
    /// Tries to retrieve a specific generic property using a specific key and using the actual type of the resulting enum
    /// </summary>
    /// <param name="dict">Reference to the full list of generic property data</param>
    /// <param name="key">Specific key of the property</param>
    /// <param name="property">The resulting property casts to the specified type as necessary</param>
    /// <typeparam name="TFinalType">The specific GenericPropertyData object the retrieved property should correspond to</typeparam>
    /// <typeparam name="TKey">Specific GenericPropertyKey object the GenericPropertyData object should correspond to</typeparam>
    /// <typeparam name="TEnum">Generic value for contained enum of the status property data</typeparam>
    public static bool TryGetProperty<TFinalType, TKey, TEnum>(this Dictionary<GenericPropertyKey, IGenericPropertyData> dict, TKey key, [NotNullWhen(true)] out TFinalType? property)
        where TFinalType : GenericPropertyData<TKey, TEnum>, IGenericPropertyData
        where TKey : GenericPropertyKey
        where TEnum : Enum
    {
        // Reset first so that every false return leaves property null, as NotNullWhen(true)
        // promises.
        property = null;
        
        if (!dict.TryGetValue(key, out var result))
        {
            return false;
        }

        // An entry of another concrete type gives false instead of throwing, because as yields
        // null.
        property = result as TFinalType;

        return property is not null;
    }
}
