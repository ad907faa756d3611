/*
 * Declares an asynchronous, nullable modules manifest fetch and a call that clears a cache.
 */
using System.Threading.Tasks;
using GG.Services.HttpClients;

namespace GG.Services.DeviceModuleLoader.ModuleInformationService;

public interface IModuleInformationService
{
    Task<ModulesManifest?> GetModulesManifest();

    void ClearCache();
}
