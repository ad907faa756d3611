/*
 * Builds the WebSocket event reporting that one action value of a sub app has changed. Build puts
 * the sub app name, action name, id and new value into a typed record and pairs it with a fixed
 * event name. The record's attributes set the camelCase JSON key names, the same spelling the
 * other event builders use for their dynamic payloads.
 */
using System;
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class SubAppActionsDataChangedMessage
{
    public static readonly string s_subAppActionsDataChanged = "EVENT_SUB_APP_ACTIONS_DATA_CHANGED";

    /// <summary>
    /// The value is passed through as given, with no conversion, so its runtime type decides how it
    /// is written out.
    /// </summary>
    public static WebSocketEvent Build(string subAppName, string actionName, Guid id, object value)
    {
        return new WebSocketEvent
        {
            Event = s_subAppActionsDataChanged,
            Data = new SubAppActionsDataChangedData
            {
                SubAppName = subAppName,
                ActionName = actionName,
                Id = id,
                Value = value
            }
        };
    }
    
    public sealed record SubAppActionsDataChangedData
    {
        [JsonPropertyName("subAppName")]
        public required string SubAppName { get; init; }
        
        [JsonPropertyName("actionName")]
        public required string ActionName  { get; init; }
        
        [JsonPropertyName("id")]
        public required Guid Id { get; init; }
        
        [JsonPropertyName("value")]
        public object? Value { get; init; }
    }
}
