using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileName;

/// <summary>
/// Provides a static method to fetch "profileName" typed properties from a
/// dictionary of properties.
/// </summary>
public static class ProfileNamePropertyFetcher
{
    /// <summary>
    /// Returns true only when the profileName entry exists and is a ProfileNameProperty; prop is
    /// non-null whenever true is returned.
    /// </summary>
    public static bool TryGetProfileNameProperty
       (this Dictionary<GenericPropertyKey, IGenericPropertyData> dict,
        [NotNullWhen(returnValue: true)] out ProfileNameProperty? prop)
    {
        return dict.TryGetProperty
            <ProfileNameProperty, ProfileNamePropertyKey, ProfileNameType>
            (ProfileName.PropName, out prop);
    }
}
