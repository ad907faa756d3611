/*
 * Declares reading the OS version as text and its architecture.
 */
using System.Runtime.InteropServices;

namespace GG.Services.OSInfo;

public interface IOSInfoService
{
    string GetOSVersion();

    Architecture GetOSArch();
}
