namespace GG.Services.Utilities;

using System.Text.Json;

public static class WebSocketParsing
{
    public static T? ToEventData<T>(this object? data)
    {
        // Already-typed payloads pass through, raw JSON is deserialized, and anything else,
        // including null, yields default.
        return data switch
        {
            T typed => typed,
            JsonElement json => json.Deserialize<T>(),
            _ => default,
        };
    }
}
