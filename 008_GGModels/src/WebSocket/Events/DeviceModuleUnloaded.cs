/*
 * Builds the module-unloaded event, passing the module id and nullable engine id unchanged into
 * DeviceModuleData.
 */
namespace GG.Models.WebSocket.Events;

public static class DeviceModuleUnloaded
{
    public static readonly string s_deviceModuleUnloaded = "EVENT_DEVICE_MODULE_UNLOADED";

    public static WebSocketEvent Build(string moduleId, int? engineId)
        => new WebSocketEvent { Event = s_deviceModuleUnloaded, Data = new DeviceModuleData { ModuleId = moduleId, EngineId = engineId } };
}
