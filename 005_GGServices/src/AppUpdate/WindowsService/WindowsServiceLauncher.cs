/*
 * Starts the installer by running sc.exe "start" against a named Windows service. Everything after
 * the service name goes to the service as start arguments: install and data paths, the installer's
 * file name, its checksum and flags. sc.exe is looked up under SYSTEMROOT, first in System32 and
 * then in SysWOW64, and the lookup throws if neither folder has it. The process runs without a
 * window, and the call blocks until sc.exe exits.
 */
using System.Diagnostics;

using System.IO.Abstractions;

using GG.Services.Utilities;
using GG.Services.ApplicationConfiguration;
using GG.Models.AppUpdate.WindowsService;

namespace GG.Services.AppUpdate.WindowsService;

public class WindowsServiceLauncher : IWindowsServiceLauncher
{
    /// <summary>
    /// The service name given to sc.exe start.
    /// </summary>
    private const string UpdateServiceProxyName = "MidaLin";

    private readonly IFileSystem _fileSystem;
    private readonly IApplicationConfigurationService _applicationConfigurationService;
    private readonly IInjectableProcess _injectableProcess;

    public WindowsServiceLauncher(IFileSystem? fileSystem, IApplicationConfigurationService? applicationConfigurationService, IInjectableProcess? injectableProcess)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        _injectableProcess = injectableProcess ?? throw new ArgumentNullException(nameof(injectableProcess));
    }

    public void LaunchInstallerWithUpdateService(string updaterPath, string checksum, UpdateServiceFlags flags)
    {
        string scPath = GetServiceControlManagerPath();

        // Only the installer's file name is passed, not its folder; a null checksum is sent as an
        // empty string so the option still has a value.
        IEnumerable<string> args = [
            "start", UpdateServiceProxyName,

            "--installPath", _applicationConfigurationService.InstallPath,
            "--dataPath", _applicationConfigurationService.DataPath,
            "--installPackageName", Path.GetFileName(updaterPath),
            "--checksum", checksum ?? string.Empty,
            "--forceStartCore",
        ];

        // Opening the frontend is the default, and the flag turns it off.
        if (!flags.SkipOpenFrontend)
        {
            args = args.Append("--openFrontend");
        }

        if (flags.SilentInstallerUpdate)
        {
            args = args.Append("--silentInstallerUpdate");
        }

        // This constructor takes the arguments as a list and quotes each one as needed;
        // CreateNoWindow only takes effect because UseShellExecute is false.
        ProcessStartInfo startInfo = new(scPath, args)
        {
            UseShellExecute = false,
            CreateNoWindow = true
        };

        IProcess process = _injectableProcess.NewProcess();
        process.StartInfo = startInfo;
        process.Start();
        // This blocks the calling thread until sc.exe exits, and the exit code is not read here.
        process.WaitForExit();
    }

    /// <summary>
    /// Returns the full path to sc.exe
    /// Throws if that executable is not found
    /// </summary>
    /// <returns>path of sc.exe</returns>
    private string GetServiceControlManagerPath()
    {
        // If SYSTEMROOT is unset, the usual Windows folder is assumed.
        string systemroot = Environment.GetEnvironmentVariable("SYSTEMROOT") ?? "C:\\Windows";
        // sc.exe is in System32 on both 64-bit and 32-bit windows
        string scPathSystem32 = Path.Combine(systemroot, "System32", "sc.exe");
        if (_fileSystem.File.Exists(scPathSystem32))
        {
            return scPathSystem32;
        }

        // if we didn't find it there, check SysWOW64 since we may be running as 32-bit
        string scPathSysWOW64 = Path.Combine(systemroot, "SysWOW64", "sc.exe");
        if (_fileSystem.File.Exists(scPathSysWOW64))
        {
            return scPathSysWOW64;
        }

        // didn't find sc.exe in either
        throw new FileNotFoundException("could not find sc.exe in system directories");
    }
}
