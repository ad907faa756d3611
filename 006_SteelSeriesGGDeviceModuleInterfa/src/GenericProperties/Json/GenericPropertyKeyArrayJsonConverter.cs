/*
 * Converts a collection of property keys to and from a JSON array of identifier strings. Reading
 * resolves each string by identifier alone through the registry, ignoring any type string; unknown
 * strings are reported with a null type and dropped. For example, ["a", "b"] where only "a" is
 * registered yields one key and one callback call for "b".
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;

public sealed class GenericPropertyKeyArrayJsonConverter(
    GenericPropertyRegistry registry,
    Action<string, string>? onUnrecognizedProperty = null)
   : JsonConverter<ICollection<GenericPropertyKey>>
{
    public override bool HandleNull => true;

    public override ICollection<GenericPropertyKey>? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var result = new List<GenericPropertyKey>();
        
        if (reader.TokenType is not JsonTokenType.StartArray and not JsonTokenType.Null)
        {
            throw new JsonException($"Expected start of object while reading generic property data, found {reader.TokenType}");
        }

        // JSON null deserializes to null here and becomes an empty collection.
        var entries = JsonSerializer.Deserialize<string[]>(ref reader, options) ?? [];

        foreach (var identifier in entries)
        {
            if (!registry.TryResolveKey(identifier, out var key))
            {
                onUnrecognizedProperty?.Invoke(identifier, null!);
                continue;
            }
            
            result.Add(key);
        }

        // Array targets, such as the key arrays on the device data records, get an array; any
        // other qualifying target gets the list itself.
        return typeToConvert.IsArray ? result.ToArray() : result;
    }

    public override void Write(
        Utf8JsonWriter writer,
        ICollection<GenericPropertyKey> value,
        JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();

        foreach (var key in value)
        {
            // Only the identifier is written, so reading the array back depends on the reader's
            // registry knowing each identifier.
            JsonSerializer.Serialize(writer, key.Identifier, typeof(string), options);
        }

        writer.WriteEndArray();
    }
}
