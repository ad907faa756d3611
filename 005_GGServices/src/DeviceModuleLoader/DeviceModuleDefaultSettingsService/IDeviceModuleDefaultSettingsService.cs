/*
 * Declares an asynchronous fetch of default settings for a device module named by a string.
 */
using System.Threading.Tasks;
using GG.Services.HttpClients;

namespace GG.Services.DeviceModuleLoader.DeviceModuleDefaultSettingsService;

public interface IDeviceModuleDefaultSettingsService
{
    Task<DeviceModuleDefaultSettings> GetDefaultSettings(string moduleName);
}
