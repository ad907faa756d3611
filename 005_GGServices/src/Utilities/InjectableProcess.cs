/*
 * Each NewProcess call returns a fresh ProcessAdapter as an IProcess.
 */
using System.Diagnostics.CodeAnalysis;

namespace GG.Services.Utilities;

[ExcludeFromCodeCoverage]
public class InjectableProcess : IInjectableProcess
{
    public IProcess NewProcess() => new ProcessAdapter();
}
