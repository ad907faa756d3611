/*
 * Supplies small shared data models for the device module interface: an enum extension that reads
 * the EnumMember attribute text of a value, a record that holds firmware version strings, and two
 * readonly int-backed flag structs. ProfileFlags and WriteFlags behave the same way. Their bitwise
 * operators build new values from the wrapped ints, and HasFlag tests that every bit of the
 * argument is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface;


public static class ExtensionMethods
{
    /// <summary>
    /// Finds the enum field whose name equals the value's ToString() and returns its EnumMember
    /// Value. A value with no single named field, such as an undefined number or a combined flags
    /// value, finds no field and yields an empty string. A field without the attribute also yields
    /// an empty string.
    /// </summary>
    public static string GetEnumMember(this Enum enumValue)
    {
        var type = enumValue.GetType();
        var field = type.GetField(enumValue.ToString());
        if (field is not null)
        {
            var enumMemberAttribute = (EnumMemberAttribute[])field.GetCustomAttributes(typeof(EnumMemberAttribute), false);
            if (enumMemberAttribute.Length > 0 && enumMemberAttribute[0].Value is not null)
            {
                var enumMemberValue = enumMemberAttribute[0].Value;
                if (enumMemberValue is not null)
                {
                    return enumMemberValue;
                }
            }
        }

        return string.Empty;
    }
}


public record FirmwareVersion
{
    public ICollection<string> Versions { get; private set; }

    public FirmwareVersion() => Versions = new List<string>();

    /// <summary>
    /// The given array is stored as the collection itself, so Versions is then fixed-size: Add or
    /// Remove on it throws NotSupportedException, unlike the List made by the parameterless
    /// constructor.
    /// </summary>
    public FirmwareVersion(string[] versions) => Versions = versions;
}

public readonly struct ProfileFlags
{
    private readonly int _value;

    public static readonly ProfileFlags None = new(0b00);
    public static readonly ProfileFlags ProfileDeployment = new(0b01);
    public static readonly ProfileFlags IsSoftwareProfile = new(0b10);


    public ProfileFlags(int value)
    {
        _value = value;
    }

    public static ProfileFlags operator &(ProfileFlags left, ProfileFlags right) => new(left._value & right._value);
    public static ProfileFlags operator |(ProfileFlags left, ProfileFlags right) => new(left._value | right._value);
    public static ProfileFlags operator ^(ProfileFlags left, ProfileFlags right) => new(left._value ^ right._value);
    public static ProfileFlags operator ~(ProfileFlags original) => new(~original._value);


    /// <summary>
    /// True when all bits of flag are set in this value. For example, 0b11 has 0b01 because 0b11
    /// &amp; 0b01 == 0b01. HasFlag(None) is true for every value, since anything &amp; 0 is 0.
    /// </summary>
    public bool HasFlag(ProfileFlags flag)          // Central function to define what flag matching means
    {
        return (_value & flag._value) == flag._value;
    }

    /// <summary>
    /// Prints the raw bits in hex, e.g. ProfileDeployment | IsSoftwareProfile prints 0x3.
    /// </summary>
    public override string ToString()
    {
        return $"0x{_value:X}";
    }
}

public readonly struct WriteFlags
{
    private readonly int _value;

    public static readonly WriteFlags None = new(0b00);

    public static readonly WriteFlags SaveToFlash = new(0b01);

    public static readonly WriteFlags Transient = new(0b10);

    public WriteFlags(int value)
    {
        _value = value;
    }

    public static WriteFlags operator &(WriteFlags left, WriteFlags right) => new(left._value & right._value);
    public static WriteFlags operator |(WriteFlags left, WriteFlags right) => new(left._value | right._value);
    public static WriteFlags operator ^(WriteFlags left, WriteFlags right) => new(left._value ^ right._value);
    public static WriteFlags operator ~(WriteFlags original) => new(~original._value);

    public bool HasFlag(WriteFlags flag)          // Central function to define what flag matching means
    {
        return (_value & flag._value) == flag._value;
    }

    public override string ToString()
    {
        return $"0x{_value:X}";
    }
}
