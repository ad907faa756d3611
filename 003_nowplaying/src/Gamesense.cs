/*
 * Registers a game with a local HTTP API and pushes now-playing events to it as JSON. ApiRegister
 * posts the game metadata once and then one event binding per Status value, each drawing a
 * three-line screen of title, artist and a progress bar. SendMediaEvent later posts frames whose
 * keys match those bindings. Both serialize DTOs with the shared _options and hand the JSON to
 * SendRequest, which posts it to a path under the address from GGApiUtils. SendRequest is async
 * void, so callers return before the request is sent and can't see its result or failure.
 */
using NowPlaying.Utils;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using NowPlaying.Dto;

namespace now_playing;

internal class Gamesense
{
    /// <summary>
    /// Icon id used by every status binding except PAUSED, which gets PauseIconId instead.
    /// </summary>
    private const int MusicIconId = 23;
    private const int PauseIconId = 25;
    
    private const string NowPlayingName = "NOW_PLAYING";
    private const string NowPlayingDisplayName = "NowPlaying";

    /// <summary>
    /// A null naming policy keeps the JsonPropertyName names as written. WhenWritingNull drops null
    /// properties, so each Line emits only the one of has-text or has-progress-bar that it sets.
    /// </summary>
    private JsonSerializerOptions _options = new JsonSerializerOptions
    {
        PropertyNamingPolicy = null,
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Sends the metadata post first and then the bindings. SendRequest isn't awaited, so the posts
    /// may complete in any order.
    /// </summary>
    public void ApiRegister()
    {
        GameMetadata metadata = new GameMetadata
        {
            Game = NowPlayingName,
            GameDisplayName = NowPlayingDisplayName,
            DeinitTimer = 4000
        };
        SendRequest("game_metadata", JsonSerializer.Serialize(metadata, _options));

        // Enum.GetValues yields all six Status members, so six bindings are posted, each named by
        // ToString, e.g. "PAUSED". SendMediaEvent uses the same names in its event field.
        foreach (Status status in Enum.GetValues(typeof(Status)))
        {
            BindGameEvent bindGameEvent = new BindGameEvent
            {
                Game = NowPlayingName,
                Event = status.ToString(),
                MinValue = 0,
                MaxValue = 0,
                ValueOptional = true,
                Handlers = new List<Handler>(new[]
                {
                    new Handler
                    {
                        DeviceType = "screened",
                        Mode = "screen",
                        Zone = "one",
                        Datas = new List<HandlerData>(new[]
                        {
                            new HandlerData
                            {
                                Low = 0,
                                High = 0,
                                Datas = new List<HandlerDataInner>(new[]
                                {
                                    new HandlerDataInner
                                    {
                                        // The context keys title, artist and percent match the
                                        // JSON names in MediaEventFrame, which SendMediaEvent
                                        // fills.
                                        Lines = new List<Line>(new[]
                                        {
                                            new Line { HasText = true, ContextFrameKey = "title" },
                                            new Line { HasText = true, ContextFrameKey = "artist" },
                                            new Line { HasProgressBar = true, ContextFrameKey = "percent" }
                                        }),
                                        LengthMillis = 3000,
                                        Repeats = 0,
                                        RangeIndex = 0,
                                        Index = 0,
                                        IconId = status.Equals(Status.PAUSED) ? PauseIconId : MusicIconId
                                    }
                                })
                            }
                        })
                    }
                })
            };
            SendRequest("bind_game_event", JsonSerializer.Serialize(bindGameEvent, _options));
        }
    }

    /// <summary>
    /// percent is a fraction from 0 to 1. Convert.ToInt32 rounds a hundred times it to the nearest
    /// int, with ties going to even: 0.456 gives 46, and 0.125 gives 12.
    /// </summary>
    public void SendMediaEvent(string title, string artist, string status, double percent)
    {
        MediaEvent @event = new MediaEvent
        {
            Game = NowPlayingName,
            Event = status,
            Data = new MediaEventData
            {
                Frame = new MediaEventFrame
                {
                    Title = title,
                    Artist = artist,
                    Percent = Convert.ToInt32(percent * 100)
                }
            }
        };
        SendRequest("game_event", JsonSerializer.Serialize(@event, _options));
    }

    /// <summary>
    /// A new HttpClient is made for each call and disposed when the request ends. Non-success
    /// status codes and any exception are only written to the console.
    /// </summary>
    private async void SendRequest(string path, string payload)
    {
        using (var client = new HttpClient())
        {
            var content = new StringContent(payload, Encoding.UTF8, "application/json");
            try
            {
                // Throws if GetGGAddress returned null; the catch below takes it.
                client.BaseAddress = new Uri(GGApiUtils.GetGGAddress());
                // path is relative, so it is appended to the base address, which GGApiUtils ends
                // with a slash. Without that slash, the base's last path segment would be
                // replaced.
                var response = await client.PostAsync(path, content);
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Response received: " + await response.Content.ReadAsStringAsync());
                }
                else
                {
                    Console.WriteLine($"Error: {response.StatusCode} with path : {path}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception occurred: " + ex.Message);
            }
        }
    }
}
