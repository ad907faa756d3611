/*
 * JSON settings for the performance coach: an on/off flag and a required combo-trigger shortcut.
 */
using System.Text.Json.Serialization;
using GG.Models.InputLib;

namespace GG.Models.AimTools.PerformanceCoach;

public class PerformanceCoachConfig
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("shortcut")]
    public required ComboTrigger Shortcut { get; set; }
}
