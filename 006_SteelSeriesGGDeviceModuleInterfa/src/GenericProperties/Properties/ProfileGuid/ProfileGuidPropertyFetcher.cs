using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileGuid;

/// <summary>
/// Provides a static method to fetch "profileGuid" typed properties from a
/// dictionary of properties.
/// </summary>
public static class ProfileGuidPropertyFetcher
{
    /// <summary>
    /// Returns false when the profileGuid key is missing or its entry is of another type.
    /// </summary>
    public static bool TryGetProfileGuidProperty
       (this Dictionary<GenericPropertyKey, IGenericPropertyData> dict,
        [NotNullWhen(returnValue: true)] out ProfileGuidProperty? prop)
    {
        // Searches the property dictionary, not the status dictionary.
        return dict.TryGetProperty
            <ProfileGuidProperty, ProfileGuidPropertyKey, ProfileGuidType>
            (ProfileGuid.PropName, out prop);
    }
}
