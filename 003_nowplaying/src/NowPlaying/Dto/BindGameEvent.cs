/*
 * Maps one event binding for the bind_game_event request onto snake_case JSON names. Gamesense
 * fills one per Status value, with a nested Handler list describing the screen. IconId is an int,
 * so it is written even when unset, as 0.
 */
using System.Text.Json.Serialization;

namespace NowPlaying.Dto;


public class BindGameEvent
{
    [JsonPropertyName("game")] 
    public string Game { get; set; }

    [JsonPropertyName("event")] 
    public string Event { get; set; }

    [JsonPropertyName("min_value")] 
    public int MinValue { get; set; }

    [JsonPropertyName("max_value")] 
    public int MaxValue { get; set; }

    [JsonPropertyName("icon_id")] 
    public int IconId { get; set; }

    [JsonPropertyName("value_optional")] 
    public bool ValueOptional { get; set; }

    [JsonPropertyName("handlers")] 
    public List<Handler> Handlers { get; set; }
}
