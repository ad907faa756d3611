// Linux stand-in for GG.Interop's utility service (Marshal.GetLastWin32Error): the Windows error code that the
// last call of a Linux stand-in in this folder left on the calling thread. Not used on Windows.
namespace GG.Interop.Services.WindowsUtility;

public sealed class WindowsUtilityStandIn : IWindowsUtilityService
{
    [ThreadStatic]
    private static int t_lastError;

    public int GetLastWin32Error() => t_lastError;

    /// <summary>Leaves <paramref name="error"/> as the thread's last error and returns <paramref name="result"/>.</summary>
    internal static T SetLastError<T>(int error, T result)
    {
        t_lastError = error;
        return result;
    }
}
