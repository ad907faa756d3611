/*
 * Models the "key_bindings" property as a BindingList of Binding entries, each holding a key
 * number, an optional layer and a required mapping; the BindingList constructor tags the list with
 * the shared PropName key and the KeypressBindings type.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.KeyBindings;

public record Binding
{
    [JsonPropertyName("key")]
    public int Key { get; set; }

    [JsonPropertyName("layer")]
    public string? Layer { get; set; }

    [JsonPropertyName("mapping")]
    public required IMapping Mapping { get; set; }
}

public record BindingList : GenericPropertyData<KeyBindingsPropertyKey, KeyBindingsTypes>
{
    [JsonPropertyName("bindings")]
    public List<Binding> Bindings { get; set; } = new();

    public BindingList() : base(KeyBindings.PropName, KeyBindingsTypes.KeypressBindings)
    {
    }

    public override string ToString()
    {
        // With two bindings this yields "Type ", the serialized type, a period, two spaces, then
        // "2 binding(s)".
        return string.Format("Type {0}.  {1} binding(s)", Type.ToSerializedValue(), Bindings.Count);
    }

    public override BindingList ShallowCopy()
    {
        // MemberwiseClone copies the Bindings reference, so the copy and the original share one
        // list, and adding to either shows in both.
        return (BindingList)MemberwiseClone();
    }
}

public record KeyBindingsPropertyKey : GenericPropertyKey
{
    public KeyBindingsPropertyKey() : base(KeyBindings.s_keyBindingsKeyString)
    {
    }
}

public static class KeyBindings
{
    public static string ToSerializedValue(this KeyBindingsTypes type)
    {
        return type.GetEnumMember();
    }


    /// <summary>
    /// Kept above PropName so this string is set before PropName's constructor reads it.
    /// </summary>
    internal static readonly string s_keyBindingsKeyString = "key_bindings";

    public static readonly KeyBindingsPropertyKey PropName = new();
}
