/*
 * Serializes as a JSON object with a single "error" string, which object initializers must set.
 */
using System.Text.Json.Serialization;

namespace GG.API.Models;

public record ErrorResponse
{
    [JsonPropertyName("error")]
    public required string Error { get; set; }
}
