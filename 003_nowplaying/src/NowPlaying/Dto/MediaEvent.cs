/*
 * Shapes the game_event body: game key, event name, and a frame whose title, artist and percent
 * keys feed the screen lines bound in Gamesense. Percent is an int from 0 to 100 when the given
 * fraction lies between 0 and 1.
 */
using System.Text.Json.Serialization;

namespace NowPlaying.Dto;

public class MediaEvent
{
    [JsonPropertyName("game")] 
    public string Game { get; set; }

    [JsonPropertyName("event")] 
    public string Event { get; set; }

    [JsonPropertyName("data")] 
    public MediaEventData Data { get; set; }
}

public class MediaEventData
{
    [JsonPropertyName("frame")] 
    public MediaEventFrame Frame { get; set; }
}

public class MediaEventFrame
{
    [JsonPropertyName("title")] 
    public string Title { get; set; }

    [JsonPropertyName("artist")] 
    public string Artist { get; set; }

    [JsonPropertyName("percent")] 
    public int Percent { get; set; }
}
