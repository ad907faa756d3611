/*
 * Outcome of a window lookup: a status, nullable window data, and an error message that is empty
 * by default.
 */
namespace GG.Models.AppWindowParser;

public record WindowInformationResult
{
    public WindowInformationStatus Status { get; set; }
    public WindowInformation? WindowInformation { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
}
