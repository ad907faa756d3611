using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GG.Services.Utilities;

/// <summary>
/// A new process, or the given one, seen as an IProcess.
/// </summary>
[ExcludeFromCodeCoverage]
public class ProcessAdapter(Process process) : IProcess
{
    private readonly Process _process = process;

    public ProcessAdapter() : this(new Process())
    {
    }

    public ProcessStartInfo StartInfo
    {
        get => _process.StartInfo;
        set => _process.StartInfo = value;
    }

    public bool Start() => _process.Start();

    public void WaitForExit() => _process.WaitForExit();
}
