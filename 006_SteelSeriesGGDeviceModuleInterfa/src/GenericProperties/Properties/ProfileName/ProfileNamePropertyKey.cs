using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileName;

//! The property key name.
//! This refers to the database key, not a label within a JSON element hierarchy.
public record ProfileNamePropertyKey : GenericPropertyKey
{
    /// <summary>
    /// Every instance uses the same key string, so all instances address the same database entry.
    /// </summary>
    public ProfileNamePropertyKey() : base(ProfileName.s_profileNameKeyString)
    { }

    /// <summary>
    /// Provides a string representation of this object, including the KeyName.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("ProfileNamePropertyKey");
        builder.Append(" { ");
        // A space is added only when members were printed, which keeps an empty key printing as "{
        // }".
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

    /// <summary>
    /// Equality and hashing come from the base key, so any two instances of this key stay
    /// interchangeable as dictionary keys.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public virtual bool Equals(ProfileNamePropertyKey? other)
    {
        return (object)this == other || base.Equals(other);
    }

    protected ProfileNamePropertyKey(ProfileNamePropertyKey original) : base(original)
    { }
}
