/*
 * Declares a per-device existence check and a default-settings insert that returns a bool.
 */
namespace GG.Services.GlobalDeviceSettings;

public interface IGlobalDeviceSettingsRepository
{
    bool ExistsForDevice(int deviceId);

    bool InsertDefaultsIfMissing(int deviceId, string settingsJson);
}
