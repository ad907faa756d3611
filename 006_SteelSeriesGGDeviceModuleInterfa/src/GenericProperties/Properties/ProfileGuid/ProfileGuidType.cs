using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileGuid;

/// <summary>
/// Identifies the type of serialized profileGuid for use as dictionary keys for sub-serializations,
/// or to identify the type of serialized chunk that is being processed.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum ProfileGuidType
{
    /// <summary>
    /// The JSON key for a profile GUID comes from this Value string; changing it breaks existing
    /// data.
    /// </summary>
    [EnumMember(Value = "profile_guid")]
    ProfileGuid
}
