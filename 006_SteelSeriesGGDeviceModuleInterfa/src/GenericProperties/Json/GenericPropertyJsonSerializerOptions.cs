/*
 * Builds serializer options in which a dictionary converter and a key-collection converter factory
 * share one registry and the same unrecognized-property callback. The registry always scans the
 * assembly that defines it first, then each extra assembly in the order given, so property classes
 * in those assemblies become resolvable too.
 */
using System.Reflection;
using System.Text.Json;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;

public static class GenericPropertyJsonSerializerOptions
{
    public static JsonSerializerOptions Create(
        Action<string, string>? onUnrecognizedProperty = null,
        Action<string, string, Exception>? onMalformedProperty = null,
        params Assembly[] additionalAssemblies)
    {
        GenericPropertyRegistry registry = new(typeof(GenericPropertyRegistry).Assembly);

        foreach (Assembly asm in additionalAssemblies)
        {
            registry.RegisterAssembly(asm);
        }

        return new JsonSerializerOptions
        {
            Converters =
            {
                new GenericPropertyDataDictionaryJsonConverter(registry, onUnrecognizedProperty, onMalformedProperty),
                new GenericPropertyKeyArrayJsonConverterFactory(registry, onUnrecognizedProperty)
            }
        };
    }
}
