using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileGuid;

//! The property key name.
//! This refers to the database key, not a label within a JSON element hierarchy.
public record ProfileGuidPropertyKey : GenericPropertyKey
{
    /// <summary>
    /// Constructed from one shared string, so every instance of this key compares equal to every
    /// other.
    /// </summary>
    public ProfileGuidPropertyKey() : base(ProfileGuid.s_profileGuidKeyString)
    { }

    /// <summary>
    /// Provides a string representation of this object, including the KeyName.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("ProfileGuidPropertyKey");
        builder.Append(" { ");
        // The space follows the members only when some were printed, giving "{ }" when there were
        // none.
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
    /// Defers to the base key for hashing and equality, the same as the other property keys.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public virtual bool Equals(ProfileGuidPropertyKey? other)
    {
        return (object)this == other || base.Equals(other);
    }

    protected ProfileGuidPropertyKey(ProfileGuidPropertyKey original) : base(original)
    { }
}
