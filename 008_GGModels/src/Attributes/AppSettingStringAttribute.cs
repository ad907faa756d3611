namespace GG.Models.Attributes;

/// <summary>
/// A string application setting: its key in the settings table and its default.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AppSettingStringAttribute(string databaseKey, string defaultValue) : Attribute
{
    public string DatabaseKey { get; } = databaseKey;
    public string DefaultValue { get; } = defaultValue;
}
