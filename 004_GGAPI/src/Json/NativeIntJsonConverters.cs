/*
 * Reads and writes native-sized integers as plain JSON numbers; each converter only applies once
 * it is added to the serializer options or attached to a property.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.API.Json;

/// <summary>
/// Window handles (nint, nuint) as JSON numbers; System.Text.Json has no converter for them.
/// </summary>
public sealed class NIntJsonConverter : JsonConverter<nint>
{
    /// <summary>
    /// A token that isn't a number fitting in a long throws from GetInt64, which fails the
    /// deserialization.
    /// </summary>
    public override nint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => (nint)reader.GetInt64();

    public override void Write(Utf8JsonWriter writer, nint value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}

public sealed class NUIntJsonConverter : JsonConverter<nuint>
{
    /// <summary>
    /// Same as the signed converter but with unsigned values, so a negative number throws.
    /// </summary>
    public override nuint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => (nuint)reader.GetUInt64();

    public override void Write(Utf8JsonWriter writer, nuint value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}
