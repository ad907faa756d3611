/*
 * Builds a WebSocketEvent named deviceConnected whose Data is a record holding the caller's device
 * identifier.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class DeviceConnectedMessage
{
    public static readonly string s_deviceConnected = "deviceConnected";

    public sealed record DeviceConnectedData
    {
        /// <summary>
        /// System.Text.Json writes this value under the key "id", not under the property name
        /// DeviceId.
        /// </summary>
        [JsonPropertyName("id")]
        public int DeviceId { get; init; }
    }

    public static WebSocketEvent Build(int deviceId)
    {
        return new WebSocketEvent
        {
            Event = s_deviceConnected,
            Data = new DeviceConnectedData()
            {
                DeviceId = deviceId
            }
        };
    }
}
