using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;

namespace SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;

/// <summary>
/// Seam over kernel32 so I/O and timing can be tested with a substitute.
/// </summary>
internal interface IKernel32
{
    SafeFileHandle CreateFile(
        string lpFileName,
        uint dwDesiredAccess,
        FILE_SHARE_MODE dwShareMode,
        [Optional] SECURITY_ATTRIBUTES? lpSecurityAttributes,
        FILE_CREATION_DISPOSITION dwCreationDisposition,
        FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes,
        [Optional] SafeHandle? hTemplateFile);

    /// <summary>
    /// Returns a raw HANDLE rather than a SafeHandle, so the caller owns it and must close it.
    /// </summary>
    HANDLE CreateEvent(
        BOOL manualReset,
        BOOL initialState,
        [Optional] PCWSTR name);

    BOOL WriteFile(SafeHandle hFile, Memory<byte> buffer,
        out uint numberOfBytesWritten, ref NativeOverlapped overlapped);

    BOOL ReadFile(SafeHandle hFile, Memory<byte> buffer,
        out uint numberOfBytesRead, ref NativeOverlapped overlapped);

    WAIT_EVENT WaitForSingleObject(SafeHandle handle, uint timeout);

    WAIT_EVENT WaitForMultipleObjects(IEnumerable<SafeHandle> handles, BOOL waitAll, uint timeoutMs);

    /// <summary>
    /// The overlapped structure must be the same one passed to the read or write it reports on.
    /// </summary>
    BOOL GetOverlappedResult(SafeFileHandle fileHandle, in NativeOverlapped overlapped, out uint numBytesWritten, BOOL wait);

    BOOL CancelIo(SafeFileHandle fileHandle);

    BOOL CancelIoEx(SafeFileHandle fileHandle);

    int GetLastWin32Error();

    BOOL DeviceIoControl(SafeFileHandle hDevice, uint ioControlCode, [Optional] Memory<byte> inBuffer, [Optional] Memory<byte> outBuffer, out uint bytesReturned, ref NativeOverlapped overlapped);

    SafeFileHandle CreateWaitableTimerEx(
        [Optional] SECURITY_ATTRIBUTES? securityAttributes,
        uint flags,
        uint desiredAccess);

    /// <summary>
    /// dueTime is passed as two 32-bit halves that the implementation joins into one 64-bit value.
    /// </summary>
    BOOL SetWaitableTimer(
        SafeHandle timerHandle,
        in FILETIME dueTime,
        int period,
        BOOL resume);
}
