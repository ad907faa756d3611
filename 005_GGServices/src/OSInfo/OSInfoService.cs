/*
 * Reports the Windows version and the process architecture by delegating to injected wrappers.
 * GetOSVersion calls RtlGetVersion through IWindowsVersion and formats the major, minor and build
 * numbers as a dotted string. GetOSArch passes through the runtime's process architecture. Neither
 * method caches, so each call queries again.
 */
using System;
using System.Runtime.InteropServices;
using GG.Interop.Services.Version;
using GG.Interop.Services.WindowsAPI.Ntdll;
using SteelSeries.GG.Logging;

namespace GG.Services.OSInfo;

public class OSInfoService : IOSInfoService
{
    readonly IWindowsVersion _windowsVersion;
    readonly IRuntimeInformationProvider _runtimeInformationProvider;
    readonly ILogger _logger;

    public OSInfoService(IWindowsVersion windowsVersion, IRuntimeInformationProvider runtimeInformationProvider, ILogger logger)
    {
        _windowsVersion = windowsVersion ?? throw new ArgumentNullException(nameof(windowsVersion));
        _runtimeInformationProvider = runtimeInformationProvider ?? throw new ArgumentNullException(nameof(runtimeInformationProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string GetOSVersion()
    {
        int result;
        RtlOsVersionInfo pVerInformation = default(RtlOsVersionInfo);
        result = _windowsVersion.RtlGetVersion(ref pVerInformation);

        // A failing status is only logged, not thrown. The string is still built from the struct,
        // which starts zeroed, so a call that writes nothing yields "0.0.0".
        if (result != ErrorCode.ERROR_SUCCESS)
        {
            // X08 prints the status as eight uppercase hex digits; for example, 5 becomes
            // 0x00000005.
            _logger.Error($"error getting OS version: 0x{result:X08}");
        }

        return $"{pVerInformation.DwMajorVersion}.{pVerInformation.DwMinorVersion}.{pVerInformation.DwBuildNumber}";
    }

    public Architecture GetOSArch()
    {
        return _runtimeInformationProvider.ProcessArchitecture;
    }
}
