/*
 * Wraps the static RuntimeInformation.ProcessArchitecture behind IRuntimeInformationProvider so
 * OSInfoService can receive it as an injected dependency.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace GG.Services.OSInfo;

[ExcludeFromCodeCoverage]
public class RuntimeInformationProvider : IRuntimeInformationProvider
{
    public Architecture ProcessArchitecture
    {
        get { return RuntimeInformation.ProcessArchitecture; }
    }
}
