/*
 * Builds the install-ready event with the update's version and whether an update is available.
 * Version is required, so every initializer must set it, while UpdateAvailable defaults to false.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppUpdateInstallReady
{
    public static readonly string s_appUpdateInstallReady = "EVENT_APP_UPDATE_INSTALL_READY";

    public static WebSocketEvent Build(string version, bool updateAvailable)
        => new WebSocketEvent
        {
            Event = s_appUpdateInstallReady,
            Data = new AppUpdateInstallReadyData { Version = version, UpdateAvailable = updateAvailable }
        };

    public sealed record AppUpdateInstallReadyData
    {
        [JsonPropertyName("version")] public required string Version { get; init; }

        [JsonPropertyName("updateAvailable")] public bool UpdateAvailable { get; init; }
    }
}
