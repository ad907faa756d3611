/*
 * Playback states. Their member names, taken through ToString, are the event names that are bound
 * and sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace NowPlaying.Dto;

[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
public enum Status
{
    CLOSED,
    PLAYING,
    OPENED,
    CHANGING,
    STOPPED,
    PAUSED,
}
