/*
 * Builds the module-unlocked event. Only the event name differs from the locked event's builder.
 */
namespace GG.Models.WebSocket.Events;

public static class DeviceModuleUnlocked
{
    public static readonly string s_deviceModuleUnlocked = "EVENT_DEVICE_MODULE_UNLOCKED";

    public static WebSocketEvent Build(string moduleId, int? engineId)
        => new WebSocketEvent { Event = s_deviceModuleUnlocked, Data = new DeviceModuleData { ModuleId = moduleId, EngineId = engineId } };
}
