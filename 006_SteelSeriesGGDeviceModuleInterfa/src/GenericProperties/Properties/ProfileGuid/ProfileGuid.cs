/*
 * Declares the "profileGuid" key text, the shared key instance, and the record holding a profile
 * GUID written to JSON as "guid". The record's constructor ties each instance to that key and the
 * ProfileGuid type. ToString prints only "Guid: " and the value, while PrintMembers, GetHashCode
 * and Equals call the base record first and then add the GUID.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileGuid;

public static class ProfileGuid
{
    internal static readonly string s_profileGuidKeyString = "profileGuid";

    public static readonly ProfileGuidPropertyKey PropName = new ProfileGuidPropertyKey();

    public static string ToSerializedValue(this ProfileGuidType type)
    {
        return type.GetEnumMember();
    }
}

//! A property fetched from the database.
public record ProfileGuidProperty : GenericPropertyData<ProfileGuidPropertyKey, ProfileGuidType>
{
    #region Serialized values
    [JsonPropertyName("guid")]
    public required Guid Guid { get; set; }
    #endregion

    public ProfileGuidProperty() : base(ProfileGuid.PropName, ProfileGuidType.ProfileGuid)
    { }

    /// <summary>
    /// Provides a string representation of this object, including the GUID.
    /// </summary>
    public override string ToString()
    {
        // ToString does not go through PrintMembers, so the key and type held by the base are left
        // out of this text.
        return string.Format("Guid: {0}", Guid);
    }

    /// <summary>
    /// Perform a shallow copy operation on this object.
    /// </summary>
    public override ProfileGuidProperty ShallowCopy()
    {
        return (ProfileGuidProperty)MemberwiseClone();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Guid = ");
        builder.Append(Guid.ToString());

        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode() * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Guid);
    }

    public virtual bool Equals(ProfileGuidProperty? other)
    {
        return (object)this == other || base.Equals(other) && EqualityComparer<Guid>.Default.Equals(Guid, other.Guid);
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    [SetsRequiredMembers]
    protected ProfileGuidProperty(ProfileGuidProperty original) : base(original)
    {
        // SetsRequiredMembers lets with-expressions and derived records build a copy without an
        // initializer for the required Guid, because the GUID is copied here.
        Guid = original.Guid;
    }
}
