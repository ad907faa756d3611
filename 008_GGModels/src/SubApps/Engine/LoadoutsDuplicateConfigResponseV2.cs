/*
 * Response carrying a single config ID, read from the "configId" key.
 */
using System.Text.Json.Serialization;

namespace GG.Models.SubApps.Engine;

public sealed record LoadoutsDuplicateConfigResponseV2(
    [property: JsonPropertyName("configId")] string ConfigId
);
