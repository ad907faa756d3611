/*
 * Models the global LED brightness property as a record holding a minimum, a maximum and a value,
 * written to JSON as "min", "max" and "value". The parameterless constructor ties every instance
 * to the shared led_brightness key and the GlobalLedBrightness type, which is the key the fetcher
 * looks it up by. ToString, PrintMembers, GetHashCode and Equals each call the base record first
 * and then add the three integers, so text, hashing and equality cover the same fields.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.LedBrightness;

/// <summary>
/// A property fetched from the database.
/// </summary>
public record GlobalLedBrightnessProperty : GenericPropertyData<LedBrightnessPropertyKey, LedBrightnessType>
{
    /// <summary>
    /// Provides a string representation of this object, including the minimum
    /// brightness, the maximum brightness, and the actual value.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("GlobalLedBrightnessProperty");
        builder.Append(" { ");
        // PrintMembers here always returns true, so the space before the closing brace is always
        // written; with an empty base part and Min 0, Max 100, Value 40 the text is
        // "GlobalLedBrightnessProperty { Min = 0, Max = 100, Value = 40 }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>
    /// Perform a shallow copy operation on this object.
    /// </summary>
    public override GlobalLedBrightnessProperty ShallowCopy()
    {
        // MemberwiseClone copies every field, base fields included, without running the copy
        // constructor, so any reference-typed field is shared with the original.
        return (GlobalLedBrightnessProperty)MemberwiseClone();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Min = ");
        builder.Append(Min.ToString());
        builder.Append(", Max = ");
        builder.Append(Max.ToString());
        builder.Append(", Value = ");
        builder.Append(Value.ToString());

        return true;
    }

    public override int GetHashCode()
    {
        // Each field is folded into the running hash by multiplying by the same constant and
        // adding, over the same fields Equals compares.
        return ((base.GetHashCode() * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Min)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Max)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Value);
    }

    public virtual bool Equals(GlobalLedBrightnessProperty? other)
    {
        return (object)this == other || base.Equals(other) && EqualityComparer<int>.Default.Equals(Min, other.Min) && EqualityComparer<int>.Default.Equals(Max, other.Max) && EqualityComparer<int>.Default.Equals(Value, other.Value);
    }

    #region Serialized values
    private int _min;
    /// <summary>
    /// The minimum brightness.
    /// </summary>
    [JsonPropertyName("min")]
    public int Min
    {
        get { return _min; }
        set { _min = value; }
    }

    /// <summary>
    /// The maximum brightness.
    /// </summary>
    private int _max;
    [JsonPropertyName("max")]
    public int Max
    {
        get { return _max; }
        set { _max = value; }
    }

    private int _value;
    /// <summary>
    /// The value of the brightness to set.
    /// </summary>
    [JsonPropertyName("value")]
    public required int Value
    {
        get { return _value; }
        set { _value = value; }
    }
    #endregion

    public GlobalLedBrightnessProperty()
        : base(LedBrightness.PropName, LedBrightnessType.GlobalLedBrightness)
    { }


    /// <summary>
    /// SetsRequiredMembers lets this constructor build a copy without an initializer for the
    /// required Value, because Value is copied here.
    /// </summary>
    [SetsRequiredMembers]
    protected GlobalLedBrightnessProperty(GlobalLedBrightnessProperty original) : base(original)
    {
        _min = original._min;
        _max = original._max;
        Value = original.Value;
    }
}
