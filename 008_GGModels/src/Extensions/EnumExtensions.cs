using System.Reflection;
using GG.Models.Attributes;

namespace GG.Models.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The member's <see cref="StringValueAttribute"/> text, or its name when it has none.
    /// </summary>
    public static string StringValue(this Enum value)
        => value.GetType().GetField(value.ToString())?.GetCustomAttribute<StringValueAttribute>()?.Value ?? value.ToString();
}
