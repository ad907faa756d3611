/*
 * Builds the module-loaded event from a module id and an engine id that may be null, wrapped in
 * DeviceModuleData.
 */
namespace GG.Models.WebSocket.Events;

public static class DeviceModuleLoaded
{
    public static readonly string s_deviceModuleLoaded = "EVENT_DEVICE_MODULE_LOADED";

    public static WebSocketEvent Build(string moduleId, int? engineId)
        => new WebSocketEvent { Event = s_deviceModuleLoaded, Data = new DeviceModuleData { ModuleId = moduleId, EngineId = engineId } };
}
