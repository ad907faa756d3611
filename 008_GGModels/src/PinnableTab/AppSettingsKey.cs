/*
 * Holds the key string deviceOwner as one shared constant.
 */
namespace GG.Models.PinnableTab;

public static class AppSettingsKey
{
    public const string DeviceOwner = "deviceOwner";
}
