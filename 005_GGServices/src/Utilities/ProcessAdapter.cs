using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GG.Services.Utilities;

[ExcludeFromCodeCoverage]
public class ProcessAdapter : IProcess
{
    private readonly Process _process = new();

    public ProcessStartInfo StartInfo
    {
        get => _process.StartInfo;
        set => _process.StartInfo = value;
    }

    public bool Start() => _process.Start();

    public void WaitForExit() => _process.WaitForExit();
}
