/*
 * Builds the WebSocket event sent when the foreground app, the loadouts, or both change. Each of
 * the three public builders fills one version-1 payload record with its own flags and passes it to
 * Create, which pairs it with the shared event name. Receivers read the HasForegroundAppChange and
 * HasLoadoutChange flags to learn which parts of the payload apply. Parts that don't apply keep
 * their defaults: an empty Configs list or an empty app record.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GG.Models.Loadouts;

namespace GG.Models.WebSocket.Events;

public static class ForegroundAppOrLoadoutChangeMessage
{
    public static readonly string s_foregroundAppOrLoadoutChange = "EVENT_FOREGROUND_APP_OR_LOADOUT_CHANGE";

    /// <summary>
    /// Sets only HasLoadoutChange, so ForegroundAppChangeData stays at its default record with an
    /// empty path and zero pid and hwnd.
    /// </summary>
    public static WebSocketEvent BuildLoadoutChange(IReadOnlyList<LoadoutsConfig> configs, string profileName,
        string profileType, bool saveToFlash)
    {
        return Create(new ForegroundAppOrLoadoutChangeDataV1
        {
            Configs = configs,
            HasLoadoutChange = true,
            ProfileName = profileName,
            ProfileType = profileType,
            SaveToFlash = saveToFlash
        });
    }

    /// <summary>
    /// Configs is required on the payload, so an empty list is passed here rather than null.
    /// </summary>
    public static WebSocketEvent BuildForegroundAppChange(ForegroundAppChangeData foregroundAppChangeData,
        string profileName, string profileType, bool saveToFlash)
    {
        return Create(new ForegroundAppOrLoadoutChangeDataV1
        {
            Configs = [],
            HasForegroundAppChange = true,
            ForegroundAppChangeData = foregroundAppChangeData,
            ProfileName = profileName,
            ProfileType = profileType,
            SaveToFlash = saveToFlash
        });
    }

    /// <summary>
    /// Sets both flags and fills both the configs and the app data.
    /// </summary>
    public static WebSocketEvent BuildForegroundAppAndLoadoutChange(ForegroundAppChangeData foregroundAppChangeData,
        IReadOnlyList<LoadoutsConfig> configs, string profileName, string profileType, bool saveToFlash)
    {
        return Create(new ForegroundAppOrLoadoutChangeDataV1
        {
            Configs = configs,
            HasForegroundAppChange = true,
            HasLoadoutChange = true,
            ForegroundAppChangeData = foregroundAppChangeData,
            ProfileName = profileName,
            ProfileType = profileType,
            SaveToFlash = saveToFlash
        });
    }

    /// <summary>
    /// Single place where the event name is paired with the payload, so all three builders share
    /// the same tag.
    /// </summary>
    private static WebSocketEvent Create(ForegroundAppOrLoadoutChangeDataV1 data)
    {
        return new WebSocketEvent
        {
            Event = s_foregroundAppOrLoadoutChange,
            Data = data
        };
    }

    /// <summary>
    /// Process path, process id and window handle of the app now in the foreground.
    /// </summary>
    public sealed record ForegroundAppChangeData
    {
        [JsonPropertyName("path")] public string Path { get; init; } = string.Empty;

        [JsonPropertyName("pid")] public uint Pid { get; init; }

        [JsonPropertyName("hwnd")] public uint Hwnd { get; init; }
    }

    public sealed record ForegroundAppOrLoadoutChangeDataV1
    {
        /// <summary>
        /// Defaults to 1 and no builder overrides it.
        /// </summary>
        [JsonPropertyName("version")] public int Version { get; init; } = 1;

        [JsonPropertyName("configs")] public required IReadOnlyList<LoadoutsConfig> Configs { get; init; }

        [JsonPropertyName("hasForegroundAppChange")]
        public bool HasForegroundAppChange { get; init; }

        [JsonPropertyName("hasLoadoutChange")] public bool HasLoadoutChange { get; init; }

        /// <summary>
        /// Defaults to a new empty record, so a loadout-only message still serializes an object
        /// here instead of null.
        /// </summary>
        [JsonPropertyName("foregroundAppChangeData")]
        public ForegroundAppChangeData ForegroundAppChangeData { get; init; } = new();

        [JsonPropertyName("profileName")] public required string ProfileName { get; init; }

        [JsonPropertyName("profileType")] public required string ProfileType { get; init; }

        [JsonPropertyName("saveToFlash")] public bool SaveToFlash { get; init; }
    }
}
