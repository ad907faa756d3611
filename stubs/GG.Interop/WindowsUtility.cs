// Stand-in for GG.Interop's utility service (Marshal.GetLastWin32Error after an interop call).
// Declarations only: the members 005 calls.
namespace GG.Interop.Services.WindowsUtility;

public interface IWindowsUtilityService
{
    int GetLastWin32Error();
}
