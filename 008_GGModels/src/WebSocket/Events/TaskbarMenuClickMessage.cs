/*
 * Builds the WebSocket event reporting a click on a taskbar menu entry; the payload carries only
 * the clicked entry's uuid.
 */
namespace GG.Models.WebSocket.Events;

public static class TaskbarMenuClickMessage
{
    public static readonly string s_taskbarMenuItemClick = "EVENT_TASKBAR_MENU_ITEM_CLICK";
    
    public static WebSocketEvent Build(string uuid)
    {
        dynamic data = new System.Dynamic.ExpandoObject();
        data.uuid = uuid;

        return new WebSocketEvent
        {
            Event = s_taskbarMenuItemClick,
            Data = data
        };
    }
}
