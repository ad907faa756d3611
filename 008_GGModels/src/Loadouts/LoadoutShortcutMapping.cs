/*
 * Links a shortcut slot number to a loadout id; deserialization fails if either snake_case key is
 * missing.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record LoadoutShortcutMapping
{
    [JsonPropertyName("shortcut_index")]
    public required int ShortcutIndex { get; init; }

    [JsonPropertyName("loadout_id")]
    public required string LoadoutId { get; init; }
}
