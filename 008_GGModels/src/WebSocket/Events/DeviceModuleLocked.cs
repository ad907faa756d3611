/*
 * Builds the module-locked event. Its data has the same DeviceModuleData shape that the loaded and
 * unloaded events use.
 */
namespace GG.Models.WebSocket.Events;

public static class DeviceModuleLocked
{
    public static readonly string s_deviceModuleLocked = "EVENT_DEVICE_MODULE_LOCKED";

    public static WebSocketEvent Build(string moduleId, int? engineId)
        => new WebSocketEvent { Event = s_deviceModuleLocked, Data = new DeviceModuleData { ModuleId = moduleId, EngineId = engineId } };
}
