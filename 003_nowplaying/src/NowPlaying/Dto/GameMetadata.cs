/*
 * Body of the game_metadata request: game key, display name, and a deinitialize timer in
 * milliseconds, which Gamesense sets to 4000.
 */
using System.Text.Json.Serialization;

namespace NowPlaying.Dto;

public class GameMetadata
{
    [JsonPropertyName("game")]
    public string Game { get; set; }

    [JsonPropertyName("game_display_name")]
    public string GameDisplayName { get; set; }

    [JsonPropertyName("deinitialize_timer_length_ms")]
    public int DeinitTimer { get; set; }
}
