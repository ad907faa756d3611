/*
 * Holds an active flag and a profiles-enabled flag, both false unless set.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record LoadoutStatusV1
{
    [JsonPropertyName("active")]
    public bool Active { get; set; }

    [JsonPropertyName("profiles_enabled")]
    public bool ProfilesEnabled { get; set; }
}
