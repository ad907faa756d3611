/*
 * Defines the key record for the LED brightness property, whose key name is the "led_brightness"
 * string. It adds no fields of its own, so printing, hashing and equality all defer to the
 * GenericPropertyKey base, and ToString only wraps the base members as "LedBrightnessPropertyKey {
 * ... }", with a space before the brace when the base prints anything.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.LedBrightness;

public record LedBrightnessPropertyKey : GenericPropertyKey
{
    public LedBrightnessPropertyKey()
        : base(LedBrightness.s_ledBrightnessKeyString)
    { }

    /// <summary>
    /// Provides a string representation of this object, including the KeyName.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("LedBrightnessPropertyKey");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public virtual bool Equals(LedBrightnessPropertyKey? other)
    {
        return (object)this == other || base.Equals(other);
    }

    protected LedBrightnessPropertyKey(LedBrightnessPropertyKey original) : base(original)
    { }
}
