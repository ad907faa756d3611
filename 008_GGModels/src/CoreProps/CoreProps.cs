using System.Text.Json.Serialization;

namespace GG.Models.CoreProps;

/// <summary>
/// coreProps.json: where the local servers listen. "address" is the GameSense server that other
/// apps read.
/// </summary>
public class CoreProps
{
    [JsonPropertyName("ggEncryptedAddress")]
    public string? GGEncryptedAddress { get; set; }

    [JsonPropertyName("address")]
    public string? GGGamesenseAddress { get; set; }

    [JsonPropertyName("encryptedAddress")]
    public string? EngineEncryptedAddress { get; set; }
}
