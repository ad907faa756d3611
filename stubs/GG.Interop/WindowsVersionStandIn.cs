// Linux stand-in for GG.Interop's OS version service (ntdll RtlGetVersion): the running OS's version, here the
// kernel's (major.minor.build). Not used on Windows.
using GG.Interop.Services.WindowsAPI.Ntdll;

namespace GG.Interop.Services.Version;

public sealed class WindowsVersionStandIn : IWindowsVersion
{
    public int RtlGetVersion(ref RtlOsVersionInfo versionInformation)
    {
        var version = Environment.OSVersion.Version;
        versionInformation.DwMajorVersion = (uint)version.Major;
        versionInformation.DwMinorVersion = (uint)version.Minor;
        versionInformation.DwBuildNumber = (uint)Math.Max(version.Build, 0);
        return ErrorCode.ERROR_SUCCESS;
    }
}
