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

    /// <summary>
    /// The "subAppName" of a sub-app event, built here (a dictionary) or sent by a client (JSON); null when absent.
    /// </summary>
    public static string? GetSubAppName(object? data)
    {
        return data switch
        {
            IDictionary<string, object> dict => dict.TryGetValue("subAppName", out var name) ? name as string : null,
            JsonElement { ValueKind: JsonValueKind.Object } json when json.TryGetProperty("subAppName", out var name)
                && name.ValueKind == JsonValueKind.String => name.GetString(),
            _ => null,
        };
    }
}
