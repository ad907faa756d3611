/*
 * Builds the performance-coach shortcut-executed event. Data is null, so the event name is its
 * whole content.
 */
namespace GG.Models.WebSocket.Events;

public static class PerformanceCoachShortcutExecutedMessage
{
    public static readonly string s_performanceCoachShortcutExecuted = "EVENT_PERFORMANCE_COACH_SHORTCUT_EXECUTED";

    public static WebSocketEvent Build()
        => new WebSocketEvent { Event = s_performanceCoachShortcutExecuted, Data = null };
}
