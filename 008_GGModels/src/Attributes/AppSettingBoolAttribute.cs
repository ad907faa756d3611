namespace GG.Models.Attributes;

/// <summary>
/// A boolean application setting: its key in the settings table and its default.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AppSettingBoolAttribute(string databaseKey, bool defaultValue) : Attribute
{
    public string DatabaseKey { get; } = databaseKey;
    public bool DefaultValue { get; } = defaultValue;
}
