// Linux stand-in for GG.Interop's process management service (kernel32 OpenProcess, QueryFullProcessImageNameW,
// CloseHandle, CreateToolhelp32Snapshot, Module32FirstW) over Linux's /proc: a process exists while /proc/<pid>
// does, and its image path (also its first module) is the target of /proc/<pid>/exe. Not used on Windows.
using System.Collections.Concurrent;
using static GG.Interop.Services.WindowsUtility.WindowsUtilityStandIn;

namespace GG.Interop.Services.ProcessManagement;

public sealed class ProcessManagementStandIn : IProcessManagementService
{
    private const int ERROR_ACCESS_DENIED = 5;
    private const int ERROR_INVALID_HANDLE = 6;
    private const int ERROR_NO_MORE_FILES = 18;
    private const int ERROR_INVALID_PARAMETER = 87;
    private const int ERROR_INSUFFICIENT_BUFFER = 122;
    private const nint INVALID_HANDLE_VALUE = -1;

    private readonly ConcurrentDictionary<nint, uint> _processIdsByHandle = new();
    private long _lastHandle;

    public nint OpenProcessForQueryLimitedInformation(uint processId) => Open(processId, 0);

    public bool TryQueryFullProcessImageName(nint processHandle, char[] buffer, ref uint length)
    {
        if (!_processIdsByHandle.TryGetValue(processHandle, out uint processId))
        {
            return SetLastError(ERROR_INVALID_HANDLE, false);
        }

        string? imagePath = GetImagePath(processId);
        if (imagePath is null)
        {
            return SetLastError(ERROR_ACCESS_DENIED, false);
        }

        // Like the Windows call, the capacity must also hold the terminating null.
        if (imagePath.Length >= Math.Min(length, (uint)buffer.Length))
        {
            return SetLastError(ERROR_INSUFFICIENT_BUFFER, false);
        }

        imagePath.CopyTo(0, buffer, 0, imagePath.Length);
        length = (uint)imagePath.Length;
        return SetLastError(0, true);
    }

    public bool CloseHandle(nint handle)
        => _processIdsByHandle.TryRemove(handle, out _) ? SetLastError(0, true) : SetLastError(ERROR_INVALID_HANDLE, false);

    public nint CreateModuleSnapshot(uint processId) => Open(processId, INVALID_HANDLE_VALUE);

    public bool IsInvalidHandle(nint handle) => handle == INVALID_HANDLE_VALUE;

    public bool TryGetFirstModuleExePath(nint snapshotHandle, out string exePath)
    {
        exePath = _processIdsByHandle.TryGetValue(snapshotHandle, out uint processId) ? GetImagePath(processId) ?? string.Empty : string.Empty;
        return exePath.Length > 0 ? SetLastError(0, true) : SetLastError(ERROR_NO_MORE_FILES, false);
    }

    private nint Open(uint processId, nint failure)
    {
        if (processId == 0 || !Directory.Exists($"/proc/{processId}"))
        {
            return SetLastError(ERROR_INVALID_PARAMETER, failure);
        }

        nint handle = (nint)Interlocked.Increment(ref _lastHandle);
        _processIdsByHandle[handle] = processId;
        return SetLastError(0, handle);
    }

    /// <summary>The process's executable, null when the process is gone or its link may not be read.</summary>
    private static string? GetImagePath(uint processId)
    {
        try
        {
            return new FileInfo($"/proc/{processId}/exe").LinkTarget;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
