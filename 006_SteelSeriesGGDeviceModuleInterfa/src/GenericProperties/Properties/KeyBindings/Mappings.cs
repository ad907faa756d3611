using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.KeyBindings;

public static class MappingExtensionMethods
{
    public static string ToSerializedValue(this MappingTypes type)
    {
        return type.GetEnumMember();
    }
}

/// <summary>
/// Mapping a key to a keyboard button, referenced by its USB HID usage code.
/// </summary>
public record KeyboardButtonMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.KeyboardButton;

    [JsonPropertyName("hid")]
    public int Hid { get; set; }
}

/// <summary>
/// Mapping a key to a combination of keyboard buttons, referenced by USB HID
/// usage codes.
/// </summary>
public record KeyboardMultiButtonMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.KeyboardMultiButton;

    /// <summary>
    /// Defaults to an empty array, so a missing "hids" yields no buttons rather than null.
    /// </summary>
    [JsonPropertyName("hids")]
    public int[] Hids { get; set; } = Array.Empty<int>();
}

/// <summary>
/// Mapping a key to a media (consumer) button, referenced by its USB HID
/// usage code.
/// </summary>
public record MediaButtonMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.MediaButton;

    [JsonPropertyName("hid")]
    public int Hid { get; set; }
}

/// <summary>
/// Mapping a key to a mouse button.
/// </summary>
public record MouseButtonMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.MouseButton;

    [JsonPropertyName("button")]
    public int Button { get; set; }
}

/// <summary>
/// Mapping a key to a mouse scroll direction.
/// </summary>
public record MouseScrollMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.MouseScroll;

    [JsonPropertyName("direction")]
    public ScrollDirection Direction { get; set; }
}

/// <summary>
/// Mapping a key to a firmware function implemented by the device itself.
/// </summary>
public record FirmwareMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.Firmware;

    /// <summary>
    /// Required, so the object initializer must set it.
    /// </summary>
    [JsonPropertyName("function")]
    public required string Function { get; set; }
}

/// <summary>
/// Mapping a key to a layer switch on the device.
/// </summary>
public record LayerSwitchMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.LayerSwitch;

    [JsonPropertyName("layer")]
    public required string Layer { get; set; }

    /// <summary>
    /// Null when no action is given.
    /// </summary>
    [JsonPropertyName("action")]
    public LayerSwitchAction? Action { get; set; }
}

/// <summary>
/// The key is deactivated (unbound).
/// </summary>
public record DeactivatedMapping : IMapping
{
    [JsonPropertyName("type")]
    public MappingTypes Type => MappingTypes.Deactivated;
}

/// <summary>
/// Resolves a polymorphic <see cref="IMapping"/> by its <c>type</c>
/// discriminator. <see cref="IMapping"/> is an interface, so System.Text.Json
/// cannot instantiate it directly; this converter reads the discriminator and
/// deserializes into the matching concrete type. Serialization uses the
/// value's own runtime type.
/// </summary>
public sealed class MappingJsonConverter : JsonConverter<IMapping>
{
    /// <summary>
    /// The whole value is buffered as a document so the discriminator can be found wherever "type"
    /// appears among the properties.
    /// </summary>
    public override IMapping Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        JsonElement root = document.RootElement;

        // A missing or non-string discriminator is rejected here, before any concrete type is
        // chosen, so a mapping never silently defaults to one kind.
        if (!root.TryGetProperty("type", out JsonElement typeElement) || typeElement.ValueKind != JsonValueKind.String)
        {
            throw new JsonException("Mapping is missing a \"type\" discriminator");
        }

        string discriminator = typeElement.GetString()!;
        // Each string must match the value the concrete record reports from its Type property, or
        // a written mapping will not read back as the same type.
        Type? concreteType = discriminator switch
        {
            "keyboard_button" => typeof(KeyboardButtonMapping),
            "keyboard_multi_button" => typeof(KeyboardMultiButtonMapping),
            "media_button" => typeof(MediaButtonMapping),
            "mouse_button" => typeof(MouseButtonMapping),
            "mouse_scroll" => typeof(MouseScrollMapping),
            "firmware" => typeof(FirmwareMapping),
            "layer_switch" => typeof(LayerSwitchMapping),
            "deactivated" => typeof(DeactivatedMapping),
            _ => throw new JsonException($"Unrecognized mapping type '{discriminator}'"),
        };

        // Deserializing into the concrete type, not IMapping, keeps this converter from being
        // invoked again on the same element. The read-only "type" property is not assigned, since
        // the record fixes it.
        return (IMapping)JsonSerializer.Deserialize(root, concreteType, options)!;
    }

    public override void Write(Utf8JsonWriter writer, IMapping value, JsonSerializerOptions options)
    {
        // Passing the runtime type writes the concrete record's own properties, including its
        // "type" discriminator; serializing as IMapping would only reach this converter again.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
