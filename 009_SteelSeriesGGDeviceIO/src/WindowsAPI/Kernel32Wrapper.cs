/*
 * Forwards kernel32 file, event, wait, overlapped I/O, device-control and waitable-timer calls to
 * the generated PInvoke methods behind IKernel32. On the way it turns Memory<byte> into spans, a
 * SafeHandle sequence into raw handles, a ref overlapped into a pointer and a FILETIME into one
 * 64-bit due time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.Threading;

namespace SteelSeries.GG.DeviceIO.WindowsAPI;

[ExcludeFromCodeCoverage]
internal class Kernel32Wrapper : IKernel32
{
    SafeFileHandle IKernel32.CreateFile(string lpFileName, uint dwDesiredAccess, FILE_SHARE_MODE dwShareMode, [Optional] SECURITY_ATTRIBUTES? lpSecurityAttributes, FILE_CREATION_DISPOSITION dwCreationDisposition,
        FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes, [Optional] SafeHandle? hTemplateFile)
    {
        return PInvoke.CreateFile(lpFileName, dwDesiredAccess, dwShareMode, lpSecurityAttributes, dwCreationDisposition, dwFlagsAndAttributes, hTemplateFile);
    }

    unsafe HANDLE IKernel32.CreateEvent(BOOL manualReset, BOOL initialState, [Optional] PCWSTR name)
    {
        // Passes no security attributes. The result is a raw HANDLE rather than a SafeHandle, so
        // the caller owns closing it.
        return PInvoke.CreateEvent(null, manualReset, initialState, name);
    }

    BOOL IKernel32.WriteFile(SafeHandle hFile, Memory<byte> buffer, out uint numberOfBytesWritten, ref NativeOverlapped overlapped)
    {
        return PInvoke.WriteFile(hFile, buffer.Span, out numberOfBytesWritten, ref overlapped);
    }

    BOOL IKernel32.ReadFile(SafeHandle hFile, Memory<byte> buffer, out uint numberOfBytesRead, ref NativeOverlapped overlapped)
    {
        return PInvoke.ReadFile(hFile, buffer.Span, out numberOfBytesRead, ref overlapped);
    }

    WAIT_EVENT IKernel32.WaitForSingleObject(SafeHandle handle, uint timeout)
    {
        return PInvoke.WaitForSingleObject(handle, timeout);
    }

    WAIT_EVENT IKernel32.WaitForMultipleObjects(IEnumerable<SafeHandle> handles, BOOL waitAll, uint timeoutMs)
    {
        // The raw handles keep the enumeration order, so a WAIT_OBJECT_0 + n result refers to the
        // nth handle; the native call accepts at most 64 handles.
        var hArray = handles.Select(h => (HANDLE)h.DangerousGetHandle()).ToArray();
        return PInvoke.WaitForMultipleObjects(hArray, waitAll, timeoutMs);
    }

    BOOL IKernel32.GetOverlappedResult(SafeFileHandle fileHandle, in NativeOverlapped overlapped, out uint numBytesWritten, BOOL wait)
    {
        return PInvoke.GetOverlappedResult(fileHandle, overlapped, out numBytesWritten, wait);
    }

    BOOL IKernel32.CancelIo(SafeFileHandle fileHandle)
    {
        return PInvoke.CancelIo(fileHandle);
    }

    unsafe BOOL IKernel32.CancelIoEx(SafeFileHandle fileHandle)
    {
        // A null overlapped pointer cancels every pending I/O on the handle from any thread of the
        // process, unlike CancelIo, which cancels only the calling thread's.
        return PInvoke.CancelIoEx(fileHandle, null);
    }

    int IKernel32.GetLastWin32Error()
    {
        // Reads the error saved by the last P/Invoke on this thread that records one, so call it
        // straight after the failing call.
        return Marshal.GetLastWin32Error();
    }

    unsafe BOOL IKernel32.DeviceIoControl(SafeFileHandle hDevice, uint ioControlCode, [Optional] Memory<byte> inBuffer, [Optional] Memory<byte> outBuffer, out uint bytesReturned, ref NativeOverlapped overlapped)
    {
        fixed (NativeOverlapped* pOverlapped = &overlapped)
        {
            return PInvoke.DeviceIoControl(hDevice, ioControlCode, inBuffer.Span, outBuffer.Span, out bytesReturned, pOverlapped);
        }
    }

    SafeFileHandle IKernel32.CreateWaitableTimerEx([Optional] SECURITY_ATTRIBUTES? securityAttributes, uint flags, uint desiredAccess)
    {
        // The string cast picks the overload that takes a timer name, so the timer is created
        // unnamed.
        return PInvoke.CreateWaitableTimerEx(securityAttributes, (string?)null, flags, desiredAccess);
    }

    unsafe BOOL IKernel32.SetWaitableTimer(SafeHandle timerHandle, in FILETIME dueTime, int period, BOOL resume)
    {
        // The high half is scaled by 2^32 and the low half is read as unsigned. For -10000, high
        // -1 and low 0xFFFFD8F0 give -4294967296 + 4294957296 = -10000; without the uint cast, the
        // low half would add -10000 instead.
        long dueTimeLong = dueTime.dwHighDateTime * 0x100000000L + (uint)dueTime.dwLowDateTime;

        // No completion routine or argument is given, so the timer only signals its handle.
        return PInvoke.SetWaitableTimer(timerHandle, dueTimeLong, period, (PTIMERAPCROUTINE?)null, null, resume);
    }
}
