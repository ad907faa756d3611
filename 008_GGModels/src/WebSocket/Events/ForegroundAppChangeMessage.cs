/*
 * Packages a path, pid and hwnd into a ForegroundAppChangeData record and wraps it as the Data of
 * a WebSocketEvent named EVENT_FOREGROUND_APP_CHANGE.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class ForegroundAppChangeMessage
{
    public static readonly string s_foregroundAppChange = "EVENT_FOREGROUND_APP_CHANGE";

    public sealed record ForegroundAppChangeData
    {
        /// <summary>
        /// Path is required, so every initializer must set it; Build passes the caller's string
        /// through.
        /// </summary>
        [JsonPropertyName("path")]
        public required string Path { get; set; }

        /// <summary>
        /// A uint Pid left unset defaults to zero.
        /// </summary>
        [JsonPropertyName("pid")]
        public uint Pid { get; set; }

        [JsonPropertyName("hwnd")]
        public uint Hwnd { get; set; }
    }
    
    public static WebSocketEvent Build(
        string path,
        uint pid,
        uint hwnd)
    {
        return new WebSocketEvent
        {
            Event = s_foregroundAppChange,
            Data = new ForegroundAppChangeData()
            {
                Path = path,
                Pid = pid,
                Hwnd = hwnd
            }
        };
    }
}
