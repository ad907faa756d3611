namespace GG.Models.AppWindowParser;

/// <summary>
/// The app behind a window: its executable path, process id and the window that belongs to it.
/// </summary>
public record WindowInformation
{
    public string App { get; set; } = string.Empty;
    public uint Pid { get; set; }
    public nint AppHwnd { get; set; }
}
