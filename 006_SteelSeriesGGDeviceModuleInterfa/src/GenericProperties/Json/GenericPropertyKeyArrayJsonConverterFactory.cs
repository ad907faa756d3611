/*
 * Decides which types the key-collection converter handles and creates it with the registry and
 * callback given at construction. A type qualifies when it, or any interface it implements, is
 * ICollection<GenericPropertyKey>. GenericPropertyKey[] qualifies through its interfaces, as does
 * List<GenericPropertyKey>.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;

public sealed class GenericPropertyKeyArrayJsonConverterFactory : JsonConverterFactory
{
    private readonly GenericPropertyRegistry _registry;
    private readonly Action<string, string>? _onUnrecognizedProperty;

    public GenericPropertyKeyArrayJsonConverterFactory(GenericPropertyRegistry registry, Action<string, string>? onUnrecognizedProperty = null)
    {
        _registry = registry;
        _onUnrecognizedProperty = onUnrecognizedProperty;
    }

    public override bool CanConvert(Type typeToConvert)
    {
        var targetElementType = typeof(GenericPropertyKey);
        
        // Prepending the type itself lets a property declared directly as
        // ICollection<GenericPropertyKey> match.
        return typeToConvert
            .GetInterfaces()
            .Prepend(typeToConvert)
            .Any(i => i.IsGenericType
                   && i.GetGenericTypeDefinition() == typeof(ICollection<>)
                   && i.GetGenericArguments()[0] == targetElementType);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        return new GenericPropertyKeyArrayJsonConverter(_registry, _onUnrecognizedProperty);
    }
}
