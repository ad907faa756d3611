// Stand-in for GG.Interop's OS version service (ntdll RtlGetVersion) and its structure.
// Declarations only: the members 005 calls.
using GG.Interop.Services.WindowsAPI.Ntdll;

namespace GG.Interop.Services.Version
{
    public interface IWindowsVersion
    {
        /// <summary>Fills the version structure; returns ErrorCode.ERROR_SUCCESS on success.</summary>
        int RtlGetVersion(ref RtlOsVersionInfo versionInformation);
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
