/*
 * Describes a screen handler as nested JSON: a Handler holds HandlerData items, each holding
 * HandlerDataInner frames, and each frame holds Lines. Every key is named explicitly, hence the
 * mix of hyphenated names, low/high and rangeIndex.
 */
using System.Text.Json.Serialization;

namespace NowPlaying.Dto;

public class Handler
{
    [JsonPropertyName("device-type")]
    public string DeviceType { get; set; }

    [JsonPropertyName("mode")]
    public string Mode { get; set; }

    [JsonPropertyName("zone")]
    public string Zone { get; set; }

    [JsonPropertyName("datas")]
    public List<HandlerData> Datas { get; set; }
}
public class HandlerData
{
    [JsonPropertyName("low")]
    public int Low { get; set; }

    [JsonPropertyName("high")]
    public int High { get; set; }

    [JsonPropertyName("datas")]
    public List<HandlerDataInner> Datas { get; set; }
}
public class HandlerDataInner
{
    [JsonPropertyName("lines")]
    public List<Line> Lines { get; set; }

    [JsonPropertyName("length-millis")]
    public int LengthMillis { get; set; }

    [JsonPropertyName("repeats")]
    public int Repeats { get; set; }

    [JsonPropertyName("rangeIndex")]
    public int RangeIndex { get; set; }

    [JsonPropertyName("index")]
    public int Index { get; set; }

    [JsonPropertyName("icon-id")]
    public int IconId { get; set; }
}
public class Line
{
    /// <summary>
    /// These flags are nullable so that Gamesense's WhenWritingNull setting omits the unset one: a
    /// text line carries no has-progress-bar key, and the reverse.
    /// </summary>
    [JsonPropertyName("has-text")]
    public bool? HasText { get; set; }

    [JsonPropertyName("has-progress-bar")]
    public bool? HasProgressBar { get; set; }

    [JsonPropertyName("context-frame-key")]
    public string ContextFrameKey { get; set; }
}
