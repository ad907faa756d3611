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
public interface IKernel32
{
    /// <summary>
    /// Built with CTL_CODE(FILE_DEVICE_KEYBOARD, 100, METHOD_IN_DIRECT, FILE_ANY_ACCESS); the GET
    /// code differs only in using METHOD_OUT_DIRECT, so the two must not be swapped.
    /// </summary>
    public const uint IOCTL_HID_SET_FEATURE = 0x000B_0191;
    public const uint IOCTL_HID_GET_FEATURE = 0x000B_0192;

    public const uint TIMER_MODIFY_STATE = 0x0002;
    public const uint SYNCHRONIZE = 0x00100000;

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
    /// With wait set to false this returns false while the operation is still pending, so callers
    /// must check the last error before treating it as a failure.
    /// </summary>
    BOOL GetOverlappedResult(SafeFileHandle fileHandle, in NativeOverlapped overlapped, out uint numBytesWritten, BOOL wait);

    BOOL CancelIo(SafeFileHandle fileHandle);

    BOOL CancelIoEx(SafeFileHandle fileHandle);

    int GetLastWin32Error();

    BOOL DeviceIoControl(SafeFileHandle hDevice, uint ioControlCode, [Optional] Memory<byte> inBuffer, [Optional] Memory<byte> outBuffer, out uint bytesReturned, ref NativeOverlapped overlapped);

    /// <summary>
    /// The handle is waitable only if desiredAccess includes SYNCHRONIZE, and SetWaitableTimer also
    /// needs TIMER_MODIFY_STATE.
    /// </summary>
    SafeFileHandle CreateWaitableTimerEx(
        [Optional] SECURITY_ATTRIBUTES? securityAttributes,
        uint flags,
        uint desiredAccess);

    /// <summary>
    /// dueTime is passed as two 32-bit halves that the implementation joins into one 64-bit value.
    /// A negative dueTime is relative in 100-nanosecond units, so -10000 fires after one millisecond;
    /// a period of zero fires once.
    /// </summary>
    BOOL SetWaitableTimer(
        SafeHandle timerHandle,
        in FILETIME dueTime,
        int period,
        BOOL resume);
}
