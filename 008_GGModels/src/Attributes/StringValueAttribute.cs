namespace GG.Models.Attributes;

/// <summary>
/// The text an enum member stands for; read by <see cref="Extensions.EnumExtensions.StringValue"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class StringValueAttribute(string value) : Attribute
{
    public string Value { get; } = value;
}
