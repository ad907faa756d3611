// Stand-in for GG.Interop's process management service (kernel32 OpenProcess with
// PROCESS_QUERY_LIMITED_INFORMATION, QueryFullProcessImageNameW, CloseHandle,
// CreateToolhelp32Snapshot, Module32FirstW). Declarations only: the members 005 calls.
namespace GG.Interop.Services.ProcessManagement;

public interface IProcessManagementService
{
    /// <summary>A handle to the process, 0 on failure.</summary>
    nint OpenProcessForQueryLimitedInformation(uint processId);

    /// <summary>Writes the process image path into buffer; length is its capacity in and the written length out.</summary>
    bool TryQueryFullProcessImageName(nint processHandle, char[] buffer, ref uint length);

    bool CloseHandle(nint handle);

    nint CreateModuleSnapshot(uint processId);

    bool IsInvalidHandle(nint handle);

    /// <summary>The path of the first module (the executable) in the snapshot.</summary>
    bool TryGetFirstModuleExePath(nint snapshotHandle, out string exePath);
}
