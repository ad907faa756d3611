// Stand-in for GG.Interop's OS version service (ntdll RtlGetVersion) and its structure: the
// members 005 calls. WindowsVersion reads the running OS's version (on Linux, the kernel's).
using GG.Interop.Services.WindowsAPI.Ntdll;

namespace GG.Interop.Services.Version
{
    public interface IWindowsVersion
    {
        /// <summary>Fills the version structure; returns ErrorCode.ERROR_SUCCESS on success.</summary>
        int RtlGetVersion(ref RtlOsVersionInfo versionInformation);
    }

    public class WindowsVersion : IWindowsVersion
    {
        public int RtlGetVersion(ref RtlOsVersionInfo versionInformation)
        {
            var version = System.Environment.OSVersion.Version;
            versionInformation.DwMajorVersion = (uint)version.Major;
            versionInformation.DwMinorVersion = (uint)version.Minor;
            versionInformation.DwBuildNumber = (uint)Math.Max(version.Build, 0);
            return ErrorCode.ERROR_SUCCESS;
        }
    }
}

namespace GG.Interop.Services.WindowsAPI.Ntdll
{
    public struct RtlOsVersionInfo
    {
        public uint DwOSVersionInfoSize;
        public uint DwMajorVersion;
        public uint DwMinorVersion;
        public uint DwBuildNumber;
        public uint DwPlatformId;
    }

    public static class ErrorCode
    {
        public const int ERROR_SUCCESS = 0;
    }
}
