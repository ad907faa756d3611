/*
 * A JSON record of one stored string value for an app and key, with creation and update
 * timestamps. Every property is required, and as a record it compares by value.
 */
using System;
using System.Text.Json.Serialization;

namespace GG.Models.AppKeyStore;

public record AppKeyStoreData
{
    [JsonPropertyName("app")]
    public required string App { get; set; }

    [JsonPropertyName("key")]
    public required string Key { get; set; }

    [JsonPropertyName("value")]
    public required string Value { get; set; }

    [JsonPropertyName("created_at")]
    public required DateTimeOffset CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public required DateTimeOffset UpdatedAt { get; set; }
}
