/*
 * Response wrapper that carries the scanned games under the camelCase key scannedGames and starts
 * as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.ApplicationScanning;

public sealed record ScannedGamesResponseV1
{
    [JsonPropertyName("scannedGames")]
    public IReadOnlyList<CondensedLibraryGame> ScannedGames { get; init; } =
        Array.Empty<CondensedLibraryGame>();
}
