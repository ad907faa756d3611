/*
 * Immutable record for one game found by a scan, mapped to JSON with snake_case keys fixed by
 * JsonPropertyName. The string and list members start empty, so a JSON object that lacks those
 * keys still deserializes them as non-null values. Two instances compare equal by value across
 * every member.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.ApplicationScanning;

public sealed record CondensedLibraryGame
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("directory")]
    public string Directory { get; init; } = string.Empty;

    [JsonPropertyName("exe_path")]
    public string ExecutablePath { get; init; } = string.Empty;

    [JsonPropertyName("launcher_executables")]
    public IReadOnlyList<string> LauncherExecutables { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Being required, every object initializer must set it, and System.Text.Json deserialization
    /// throws when the key is absent.
    /// </summary>
    [JsonPropertyName("unique_identifier")]
    public required string UniqueIdentifier { get; init; }

    [JsonPropertyName("featured_game_id")]
    public int FeaturedGameId { get; init; }

    [JsonPropertyName("image_path")]
    public string ImagePath { get; init; } = string.Empty;

    [JsonPropertyName("special_icon_css")]
    public string SpecialIconCss { get; init; } = string.Empty;

    /// <summary>
    /// Without an enum converter in the serializer options, this is written and read as the enum's
    /// numeric value.
    /// </summary>
    [JsonPropertyName("scanner_id")]
    public ScannerType ScannerId { get; init; }

    [JsonPropertyName("uninstalled")]
    public bool Uninstalled { get; init; }

    [JsonPropertyName("tags")]
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
}
