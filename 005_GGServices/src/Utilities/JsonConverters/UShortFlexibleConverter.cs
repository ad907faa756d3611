/*
 * Reads a ushort from either a JSON number or a string holding a decimal or 0x-prefixed hex value,
 * and always writes it back as a plain JSON number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.Services.Utilities.JsonConverters;

public sealed class UShortFlexibleConverter : JsonConverter<ushort>
{
    public override ushort Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            // Throws instead of clamping when the number is fractional or outside 0 to 65535.
            return reader.GetUInt16();
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var rawValue = reader.GetString();
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                throw new JsonException("Expected non-empty string value for ushort.");
            }

            var text = rawValue.Trim();
            // "0x1F" parses its tail as hex, giving 31. An invalid hex tail does not fall back to
            // decimal, so it reaches the throw below.
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                if (ushort.TryParse(text[2..], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var hex))
                {
                    return hex;
                }
            }
            else if (ushort.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var dec))
            {
                // Decimal text uses invariant culture. Out-of-range text such as "70000" fails to
                // parse and reaches the throw below.
                return dec;
            }

            throw new JsonException($"Unable to parse ushort value from '{text}'.");
        }

        throw new JsonException($"Unsupported token '{reader.TokenType}' for ushort value.");
    }

    public override void Write(Utf8JsonWriter writer, ushort value, JsonSerializerOptions options)
    {
        // Hex input does not round-trip as text: "0x1F" is written back as 31.
        writer.WriteNumberValue(value);
    }
}
