using System.Globalization;

namespace GG.Models.Attributes;

/// <summary>
/// A date application setting: its key in the settings table and its default, given as an ISO 8601
/// string since an attribute argument must be a constant.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AppSettingDateTimeAttribute(string databaseKey, string isoDefaultValue) : Attribute
{
    public string DatabaseKey { get; } = databaseKey;
    public DateTimeOffset DefaultValue { get; } = DateTimeOffset.Parse(isoDefaultValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
}
