namespace GG.Services.SubApps;

/// <summary>
/// Tells when the old GG sub-app starts or stops running.
/// </summary>
public interface IOldGGStateProvider
{
    event EventHandler<OldGGRunningStateChangedEventArgs> OldGGRunningStateChanged;
}

public class OldGGRunningStateChangedEventArgs(bool isRunning) : EventArgs
{
    public bool IsRunning { get; } = isRunning;
}
