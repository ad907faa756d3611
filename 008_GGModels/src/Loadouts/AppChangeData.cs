/*
 * Holds one app-change event as a record whose properties can be set only during initialization,
 * with strings defaulting to empty rather than null.
 */
using GG.Models.ApplicationScanning;

namespace GG.Models.Loadouts;

/// <summary>
/// Event data of app's change
/// </summary>
public sealed record AppChangeData
{
    public string Path { get; init; } = string.Empty;

    public uint Pid { get; init; }

    public uint Hwnd { get; init; }

    public string GameName { get; init; } = string.Empty;

    public string GameUid { get; init; } = string.Empty;

    /// <summary>
    /// Holds the zero value of ScannerType when left unset.
    /// </summary>
    public ScannerType GameStorefrontId { get; init; }
}
