/*
 * Holds four required, init-only values: a preset, an app string, a create path and a flag for
 * skipping creation from the preset.
 */
using GG.Models.Loadouts;

namespace GG.Services.Loadouts;

public sealed record CachedPreset
{
    public required PresetInfoV1 Preset { get; init; }
    public required string App { get; init; }
    public required string CreatePath { get; init; }
    public required bool   SkipCreateFromPreset { get; init; }
}
