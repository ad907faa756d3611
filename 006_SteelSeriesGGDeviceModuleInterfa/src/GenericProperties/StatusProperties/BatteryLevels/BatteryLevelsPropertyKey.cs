/*
 * Defines the status-property key for battery levels, built from the "batteryLevels" string. It
 * derives from GenericStatusPropertyKey rather than GenericPropertyKey, so it keys the status
 * dictionaries that SingleBatteryStatusFetcher searches. It adds no fields: printing, hashing and
 * equality defer to the base, and ToString only wraps the base members as
 * "BatteryLevelsPropertyKey { ... }".
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.BatteryLevels;

public record BatteryLevelsPropertyKey : GenericStatusPropertyKey
{
    public BatteryLevelsPropertyKey()
        : base(BatteryLevels.s_batteryLevelsKeyString)
    { }

    /// <summary>
    /// Provides a string representation of this object, including the KeyName.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("BatteryLevelsPropertyKey");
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

    public virtual bool Equals(BatteryLevelsPropertyKey? other)
    {
        return (object)this == other || base.Equals(other);
    }

    protected BatteryLevelsPropertyKey(BatteryLevelsPropertyKey original) : base(original)
    { }
}
