using System.Diagnostics;

namespace GG.Services.Utilities;

public interface IInjectableProcess
{
    IProcess NewProcess();
}

/// <summary>
/// The members of System.Diagnostics.Process that the services use.
/// </summary>
public interface IProcess
{
    ProcessStartInfo StartInfo { get; set; }

    bool Start();

    void WaitForExit();
}
