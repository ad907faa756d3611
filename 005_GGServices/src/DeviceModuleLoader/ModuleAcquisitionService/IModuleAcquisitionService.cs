/*
 * Declares acquiring a module from its info, returning a string.
 */
namespace GG.Services.DeviceModuleLoader.ModuleAcquisitionService;

public interface IModuleAcquisitionService
{
    string AcquireModule(ModuleInfo moduleInfo);
}
