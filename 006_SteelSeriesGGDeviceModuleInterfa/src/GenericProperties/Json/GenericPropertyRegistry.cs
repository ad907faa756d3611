/*
 * Builds lookup tables from property-data classes found by reflection, which the JSON converters
 * use to turn identifiers and type strings into keys and classes. Registration creates an instance
 * of each qualifying class to read its key and type string. One table maps an identifier to its
 * key; the other maps an identifier and type string to the key and the class to deserialize into.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;

public sealed class GenericPropertyRegistry
{
    private readonly Dictionary<(string Identifier, string EnumMember), (GenericPropertyKey Key, Type ConcreteType)> _entriesByIdentifierAndType = new();
    private readonly Dictionary<string, GenericPropertyKey> _entriesByIdentifier = new();

    public GenericPropertyRegistry(params Assembly[] assemblies)
    {
        foreach (var assembly in assemblies)
        {
            RegisterAssembly(assembly);
        }
    }

    public void RegisterAssembly(Assembly assembly)
    {
        foreach (var type in assembly.GetTypes())
        {
            // Skipped are abstract classes, those not derived from GenericPropertyData<,>, those
            // without a public parameterless constructor, and those whose Key property is missing,
            // null or not a GenericPropertyKey.
            if (type.IsAbstract) continue;
            if (!IsConcreteGenericPropertyDataType(type)) continue;

            if (type.GetConstructor(Type.EmptyTypes) is null) continue;
            
            var instance = (IGenericPropertyData)Activator.CreateInstance(type)!;
            var key = type.GetProperty("Key")?.GetValue(instance) as GenericPropertyKey;
            if (key is null)
            {
                continue;
            }
            
            // The first class registered for an identifier keeps it here, while the pair table
            // below lets a later class overwrite an earlier one.
            _entriesByIdentifier.TryAdd(key.Identifier, key);

            var enumMember = instance.GetPropertyType().GetEnumMember();
            // A class whose type string is null or empty can still be resolved by identifier
            // alone, but never by TryResolve.
            if (!string.IsNullOrEmpty(enumMember))
            {
                _entriesByIdentifierAndType[(key.Identifier, enumMember!)] = (key, type);
            }
        }
    }

    public bool TryResolve(
        string identifier,
        string? typeValue,
        [NotNullWhen(true)] out GenericPropertyKey? key,
        [NotNullWhen(true)] out Type? concreteType)
    {
        if (typeValue is not null 
            && _entriesByIdentifierAndType.TryGetValue((identifier, typeValue), out var entry))
        {
            key = entry.Key;
            concreteType = entry.ConcreteType;
            return true;
        }
        
        key = null;
        concreteType = null;
        return false;
    }
    
    public bool TryResolveKey( string identifier, [NotNullWhen(true)] out GenericPropertyKey? key)
    {
        if (_entriesByIdentifier.TryGetValue(identifier, out var entry))
        {
            key = entry;
            return true;
        }
        
        key = null;
        return false;
    }

    private static bool IsConcreteGenericPropertyDataType(Type type)
    {
        var current = type.BaseType;

        while (current is not null)
        {
            if (current.IsGenericType &&
                current.GetGenericTypeDefinition() == typeof(GenericPropertyData<,>))
                return true;

            current = current.BaseType;
        }

        return false;
    }
}
