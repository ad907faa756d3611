/*
 * Supplies the "cpi" property key and a CpiTypes-to-string extension that delegates to
 * GetEnumMember.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;

public record CpiPropertyKey : GenericPropertyKey
{
    public CpiPropertyKey() : base(Cpi.s_cpiKeyString) { }

}

public static class Cpi
{
    public static string ToSerializedValue(this CpiTypes type)
    {
        return type.GetEnumMember();
    }


    /// <summary>
    /// Declared before PropName because static initializers run in source order; otherwise
    /// PropName's constructor would read null.
    /// </summary>
    internal static readonly string s_cpiKeyString = "cpi";

    public static readonly CpiPropertyKey PropName = new();
}
