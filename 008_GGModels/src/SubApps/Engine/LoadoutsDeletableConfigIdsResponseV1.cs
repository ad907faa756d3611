/*
 * Response listing the config IDs reported as deletable, read from the "configIds" array.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.SubApps.Engine;

public sealed record LoadoutsDeletableConfigIdsResponseV1(
    [property: JsonPropertyName("configIds")] IReadOnlyList<string> ConfigIds
);
