/*
 * Declares the "profileName" key text, the shared key instance, and the record holding a profile
 * name written to JSON as "name". The constructor ties each record to that key and the ProfileName
 * type. Name starts as an empty string before the required initializer sets it. After calling the
 * base, hashing and equality read the backing field directly.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileName;

public static class ProfileName
{
    internal static readonly string s_profileNameKeyString = "profileName";

    public static readonly ProfileNamePropertyKey PropName = new ProfileNamePropertyKey();

    public static string ToSerializedValue(this ProfileNameType type)
    {
        return type.GetEnumMember();
    }
}

//! A property fetched from the database.
public record ProfileNameProperty : GenericPropertyData<ProfileNamePropertyKey, ProfileNameType>
{
    #region Serialized values
    private string _name = string.Empty;
    [JsonPropertyName("name")]
    public required string Name
    {
        get { return _name; }
        set { _name = value; }
    }
    #endregion

    /// <summary>
    /// Provides a string representation of this object, including the name.
    /// </summary>
    public override string ToString()
    {
        // Only the name is shown here, without the base members that PrintMembers writes.
        return string.Format("Name: {0}", Name);
    }

    /// <summary>
    /// Perform a shallow copy operation on this object.
    /// </summary>
    public override ProfileNameProperty ShallowCopy()
    {
        return (ProfileNameProperty)MemberwiseClone();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("Name = ");
        builder.Append(Name);

        return true;
    }

    public override int GetHashCode()
    {
        // EqualityComparer<string>.Default compares ordinally and case-sensitively, so "Main" and
        // "main" count as different names here and in Equals.
        return base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_name);
    }

    public virtual bool Equals(ProfileNameProperty? other)
    {
        return (object)this == other || base.Equals(other) && EqualityComparer<string>.Default.Equals(_name, other._name);
    }

    public ProfileNameProperty() : base(ProfileName.PropName, ProfileNameType.ProfileName)
    { }
}
