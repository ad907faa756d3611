/*
 * String converter that reads any non-string token as null and writes a null string as an empty
 * JSON string.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.Models.Serializers;

public class NullToEmptyStringSerializer : JsonConverter<string>
{
    /// <summary>
    /// Without this, the serializer would not route nulls through Read and Write, and null would be
    /// written as JSON null.
    /// </summary>
    public override bool HandleNull => true;

    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null or a number such as 42 both yield null here.
        return reader.TokenType == JsonTokenType.String
            ? reader.GetString()
            : null;
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value ?? string.Empty);
    }
}
