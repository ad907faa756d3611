/*
 * Reads and writes a JSON object that maps property identifiers to property data. On read, each
 * entry's identifier and its "type" string go to the shared registry, which picks the concrete
 * class to deserialize the entry into. Entries that cannot be resolved or deserialized are
 * reported through the optional callbacks and left out, so one bad entry does not fail the whole
 * object. On write, each key's identifier becomes a property name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;

public sealed class GenericPropertyDataDictionaryJsonConverter(
    GenericPropertyRegistry registry,
    Action<string, string>? onUnrecognizedProperty = null,
    Action<string, string, Exception>? onMalformedProperty = null)
   : JsonConverter<Dictionary<GenericPropertyKey, IGenericPropertyData>>
{
    /// <summary>
    /// JSON null still reaches Read, where it yields an empty dictionary rather than null.
    /// </summary>
    public override bool HandleNull => true;

    public override Dictionary<GenericPropertyKey, IGenericPropertyData>? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var result = new Dictionary<GenericPropertyKey, IGenericPropertyData>();

        if (reader.TokenType is not JsonTokenType.StartObject and not JsonTokenType.Null)
        {
            throw new JsonException($"Expected start of object while reading generic property data, found {reader.TokenType}");
        }

        // Reading into string-keyed JsonElements consumes the whole object and leaves the reader
        // on its end token, as a converter must; this target type does not match this converter,
        // so the call does not recurse into it.
        var entries = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(ref reader, options) ?? new();

        foreach (var (identifier, element) in entries)
        {
            // A value that is not an object, or a missing or non-string "type", becomes null, and
            // TryResolve never matches null, so that entry is reported as unrecognized.
            var typeValue = element.ValueKind == JsonValueKind.Object && element.TryGetProperty("type", out var typeProp) && typeProp.ValueKind == JsonValueKind.String
               ? typeProp.GetString()
               : null;

            // Identifier and type string must match one registered pair, so a known identifier
            // sent with a type string registered only for another identifier is still
            // unrecognized.
            if (!registry.TryResolve(identifier, typeValue, out var key, out var concreteType))
            {
                onUnrecognizedProperty?.Invoke(identifier, typeValue!);
                continue;
            }

            try
            {
                // The whole element, "type" included, is deserialized with the same options into
                // the resolved class.
                var value = JsonSerializer.Deserialize(element, concreteType, options);

                if (value is IGenericPropertyData data)
                {
                    result[key] = data;
                }
                else
                {
                    onMalformedProperty?.Invoke(identifier, typeValue!, new JsonException($"Deserialized value for '{identifier}' ({concreteType}) was {(value is null ? "null" : "not an IGenericPropertyData")}"));
                }
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught here; any other exception from deserialization
                // propagates out of Read.
                onMalformedProperty?.Invoke(identifier, typeValue!, ex);
            }
        }

        return result;
    }

    public override void Write(
        Utf8JsonWriter writer,
        Dictionary<GenericPropertyKey, IGenericPropertyData> value,
        JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        foreach (var (key, data) in value)
        {
            writer.WritePropertyName(key.Identifier);
            // Passing the runtime type rather than the interface makes the serializer write the
            // concrete class's members.
            JsonSerializer.Serialize(writer, data, data.GetType(), options);
        }

        writer.WriteEndObject();
    }
}
