/*
 * Declares reading initial settings values for a device id and module name.
 */
namespace GG.Services.GlobalDeviceSettings;

public interface IGlobalDeviceSettingsService
{
    void ReadInitialValuesForDevice(int deviceId, string moduleName);
}
