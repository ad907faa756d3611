// Stands in for the Microsoft.Windows.CsWin32 generator's output (not served): the PInvoke members that 009's four
// Windows wrappers call, in the shapes they call them, generated public ("public": true). Declarations and the
// generator's marshalling overloads only; they reach the Windows DLLs, so they run on Windows alone.
using global::System;
using global::System.Runtime.InteropServices;
using global::System.Threading;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Devices.DeviceAndDriverInstallation;
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Devices.Properties;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.Threading;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        public static readonly Guid GUID_DEVINTERFACE_HID = new Guid(0x4D1E55B2, 0xF16F, 0x11CF, 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30);

        // CFGMGR32.dll

        [DllImport("CFGMGR32.dll", ExactSpelling = true, EntryPoint = "CM_Get_Device_ID_List_SizeW")]
        public static extern unsafe CONFIGRET CM_Get_Device_ID_List_Size(uint* pulLen, PCWSTR pszFilter, uint ulFlags);

        public static unsafe CONFIGRET CM_Get_Device_ID_List_Size(out uint pulLen, string? pszFilter, uint ulFlags)
        {
            fixed (uint* pulLenLocal = &pulLen)
            fixed (char* pszFilterLocal = pszFilter)
            {
                return CM_Get_Device_ID_List_Size(pulLenLocal, pszFilterLocal, ulFlags);
            }
        }

        /// <summary>
        /// No extern here carries DefaultDllImportSearchPaths, unlike the generator's declarations,
        /// which limit the search for each DLL to System32; the runtime's default probing order is
        /// used instead.
        /// </summary>
        [DllImport("CFGMGR32.dll", ExactSpelling = true, EntryPoint = "CM_Get_Device_ID_ListW")]
        public static extern CONFIGRET CM_Get_Device_ID_List(PCWSTR pszFilter, PZZWSTR Buffer, uint BufferLen, uint ulFlags);

        public static unsafe CONFIGRET CM_Get_Device_ID_List(string? pszFilter, PZZWSTR Buffer, uint BufferLen, uint ulFlags)
        {
            fixed (char* pszFilterLocal = pszFilter)
            {
                return CM_Get_Device_ID_List(pszFilterLocal, Buffer, BufferLen, ulFlags);
            }
        }

        [DllImport("CFGMGR32.dll", ExactSpelling = true, EntryPoint = "CM_Get_Device_Interface_List_SizeW")]
        public static extern unsafe CONFIGRET CM_Get_Device_Interface_List_Size(uint* pulLen, Guid* InterfaceClassGuid, PCWSTR pDeviceID, CM_GET_DEVICE_INTERFACE_LIST_FLAGS ulFlags);

        public static unsafe CONFIGRET CM_Get_Device_Interface_List_Size(out uint pulLen, in Guid InterfaceClassGuid, PWSTR pDeviceID, CM_GET_DEVICE_INTERFACE_LIST_FLAGS ulFlags)
        {
            fixed (uint* pulLenLocal = &pulLen)
            fixed (Guid* InterfaceClassGuidLocal = &InterfaceClassGuid)
            {
                return CM_Get_Device_Interface_List_Size(pulLenLocal, InterfaceClassGuidLocal, pDeviceID, ulFlags);
            }
        }

        [DllImport("CFGMGR32.dll", ExactSpelling = true, EntryPoint = "CM_Get_Device_Interface_ListW")]
        public static extern unsafe CONFIGRET CM_Get_Device_Interface_List(Guid* InterfaceClassGuid, PCWSTR pDeviceID, PZZWSTR Buffer, uint BufferLen, CM_GET_DEVICE_INTERFACE_LIST_FLAGS ulFlags);

        public static unsafe CONFIGRET CM_Get_Device_Interface_List(in Guid InterfaceClassGuid, PWSTR pDeviceID, PZZWSTR Buffer, uint BufferLen, CM_GET_DEVICE_INTERFACE_LIST_FLAGS ulFlags)
        {
            fixed (Guid* InterfaceClassGuidLocal = &InterfaceClassGuid)
            {
                return CM_Get_Device_Interface_List(InterfaceClassGuidLocal, pDeviceID, Buffer, BufferLen, ulFlags);
            }
        }

        [DllImport("CFGMGR32.dll", ExactSpelling = true, EntryPoint = "CM_Get_Device_Interface_PropertyW")]
        public static extern unsafe CONFIGRET CM_Get_Device_Interface_Property(PCWSTR pszDeviceInterface, DEVPROPKEY* PropertyKey, DEVPROPTYPE* PropertyType, byte* PropertyBuffer, uint* PropertyBufferSize, uint ulFlags);

        public static unsafe CONFIGRET CM_Get_Device_Interface_Property(string pszDeviceInterface, in DEVPROPKEY PropertyKey, out DEVPROPTYPE PropertyType, Span<byte> PropertyBuffer, ref uint PropertyBufferSize, uint ulFlags)
        {
            fixed (char* pszDeviceInterfaceLocal = pszDeviceInterface)
            fixed (DEVPROPKEY* PropertyKeyLocal = &PropertyKey)
            fixed (DEVPROPTYPE* PropertyTypeLocal = &PropertyType)
            fixed (byte* PropertyBufferLocal = PropertyBuffer)
            fixed (uint* PropertyBufferSizeLocal = &PropertyBufferSize)
            {
                return CM_Get_Device_Interface_Property(pszDeviceInterfaceLocal, PropertyKeyLocal, PropertyTypeLocal, PropertyBufferLocal, PropertyBufferSizeLocal, ulFlags);
            }
        }

        [DllImport("CFGMGR32.dll", ExactSpelling = true)]
        public static extern unsafe CONFIGRET CM_Register_Notification(CM_NOTIFY_FILTER* pFilter, void* pContext, PCM_NOTIFY_CALLBACK pCallback, HCMNOTIFICATION* pNotifyContext);

        public static unsafe CONFIGRET CM_Register_Notification(in CM_NOTIFY_FILTER pFilter, void* pContext, PCM_NOTIFY_CALLBACK pCallback, out CM_Unregister_NotificationSafeHandle pNotifyContext)
        {
            fixed (CM_NOTIFY_FILTER* pFilterLocal = &pFilter)
            {
                HCMNOTIFICATION pNotifyContextLocal;
                CONFIGRET __result = CM_Register_Notification(pFilterLocal, pContext, pCallback, &pNotifyContextLocal);
                pNotifyContext = new CM_Unregister_NotificationSafeHandle(pNotifyContextLocal, ownsHandle: true);
                return __result;
            }
        }

        [DllImport("CFGMGR32.dll", ExactSpelling = true)]
        public static extern CONFIGRET CM_Unregister_Notification(HCMNOTIFICATION NotifyContext);

        // HID.dll

        [DllImport("HID.dll", ExactSpelling = true)]
        public static extern unsafe BOOLEAN HidD_GetAttributes(HANDLE HidDeviceObject, HIDD_ATTRIBUTES* Attributes);

        public static unsafe BOOLEAN HidD_GetAttributes(SafeHandle HidDeviceObject, out HIDD_ATTRIBUTES Attributes)
        {
            fixed (HIDD_ATTRIBUTES* AttributesLocal = &Attributes)
            {
                bool addRef = false;
                try
                {
                    return HidD_GetAttributes(AddRef(HidDeviceObject, ref addRef), AttributesLocal);
                }
                finally
                {
                    Release(HidDeviceObject, addRef);
                }
            }
        }

        [DllImport("HID.dll", ExactSpelling = true)]
        public static extern unsafe BOOLEAN HidD_GetPreparsedData(HANDLE HidDeviceObject, PHIDP_PREPARSED_DATA* PreparsedData);

        public static unsafe BOOLEAN HidD_GetPreparsedData(SafeHandle HidDeviceObject, out PHIDP_PREPARSED_DATA PreparsedData)
        {
            fixed (PHIDP_PREPARSED_DATA* PreparsedDataLocal = &PreparsedData)
            {
                bool addRef = false;
                try
                {
                    return HidD_GetPreparsedData(AddRef(HidDeviceObject, ref addRef), PreparsedDataLocal);
                }
                finally
                {
                    Release(HidDeviceObject, addRef);
                }
            }
        }

        [DllImport("HID.dll", ExactSpelling = true)]
        public static extern BOOLEAN HidD_FreePreparsedData(PHIDP_PREPARSED_DATA PreparsedData);

        [DllImport("HID.dll", ExactSpelling = true)]
        public static extern unsafe BOOLEAN HidD_GetProductString(HANDLE HidDeviceObject, void* Buffer, uint BufferLength);

        public static unsafe BOOLEAN HidD_GetProductString(SafeHandle HidDeviceObject, Span<byte> Buffer)
        {
            fixed (byte* BufferLocal = Buffer)
            {
                var length = (uint)Buffer.Length;
                bool addRef = false;
                try
                {
                    return HidD_GetProductString(AddRef(HidDeviceObject, ref addRef), BufferLocal, length);
                }
                finally
                {
                    Release(HidDeviceObject, addRef);
                }
            }
        }

        [DllImport("HID.dll", ExactSpelling = true)]
        public static extern unsafe NTSTATUS HidP_GetCaps(PHIDP_PREPARSED_DATA PreparsedData, HIDP_CAPS* Capabilities);

        public static unsafe NTSTATUS HidP_GetCaps(PHIDP_PREPARSED_DATA PreparsedData, out HIDP_CAPS Capabilities)
        {
            fixed (HIDP_CAPS* CapabilitiesLocal = &Capabilities)
            {
                return HidP_GetCaps(PreparsedData, CapabilitiesLocal);
            }
        }

        // KERNEL32.dll

        [DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = "CreateFileW", SetLastError = true)]
        public static extern unsafe HANDLE CreateFile(PCWSTR lpFileName, uint dwDesiredAccess, FILE_SHARE_MODE dwShareMode, SECURITY_ATTRIBUTES* lpSecurityAttributes, FILE_CREATION_DISPOSITION dwCreationDisposition, FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes, HANDLE hTemplateFile);

        public static unsafe SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, FILE_SHARE_MODE dwShareMode, SECURITY_ATTRIBUTES? lpSecurityAttributes, FILE_CREATION_DISPOSITION dwCreationDisposition, FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes, SafeHandle? hTemplateFile)
        {
            fixed (char* lpFileNameLocal = lpFileName)
            {
                SECURITY_ATTRIBUTES lpSecurityAttributesLocal = lpSecurityAttributes ?? default;
                bool addRef = false;
                try
                {
                    HANDLE hTemplateFileLocal = hTemplateFile is null ? default : AddRef(hTemplateFile, ref addRef);
                    HANDLE __result = CreateFile(lpFileNameLocal, dwDesiredAccess, dwShareMode, lpSecurityAttributes.HasValue ? &lpSecurityAttributesLocal : null, dwCreationDisposition, dwFlagsAndAttributes, hTemplateFileLocal);
                    return new SafeFileHandle(__result, ownsHandle: true);
                }
                finally
                {
                    Release(hTemplateFile, addRef);
                }
            }
        }

        /// <summary>
        /// Only the raw extern is declared, unlike the generator, which also adds an overload
        /// taking a nullable SECURITY_ATTRIBUTES and a string name and returning a SafeFileHandle;
        /// the HANDLE returned here is the caller's to close.
        /// </summary>
        [DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = "CreateEventW", SetLastError = true)]
        public static extern unsafe HANDLE CreateEvent(SECURITY_ATTRIBUTES* lpEventAttributes, BOOL bManualReset, BOOL bInitialState, PCWSTR lpName);

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL WriteFile(HANDLE hFile, byte* lpBuffer, uint nNumberOfBytesToWrite, uint* lpNumberOfBytesWritten, NativeOverlapped* lpOverlapped);

        public static unsafe BOOL WriteFile(SafeHandle hFile, ReadOnlySpan<byte> lpBuffer, out uint lpNumberOfBytesWritten, ref NativeOverlapped lpOverlapped)
        {
            fixed (byte* lpBufferLocal = lpBuffer)
            fixed (uint* lpNumberOfBytesWrittenLocal = &lpNumberOfBytesWritten)
            fixed (NativeOverlapped* lpOverlappedLocal = &lpOverlapped)
            {
                var length = (uint)lpBuffer.Length;
                bool addRef = false;
                try
                {
                    return WriteFile(AddRef(hFile, ref addRef), lpBufferLocal, length, lpNumberOfBytesWrittenLocal, lpOverlappedLocal);
                }
                finally
                {
                    Release(hFile, addRef);
                }
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL ReadFile(HANDLE hFile, byte* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, NativeOverlapped* lpOverlapped);

        public static unsafe BOOL ReadFile(SafeHandle hFile, Span<byte> lpBuffer, out uint lpNumberOfBytesRead, ref NativeOverlapped lpOverlapped)
        {
            fixed (byte* lpBufferLocal = lpBuffer)
            fixed (uint* lpNumberOfBytesReadLocal = &lpNumberOfBytesRead)
            fixed (NativeOverlapped* lpOverlappedLocal = &lpOverlapped)
            {
                var length = (uint)lpBuffer.Length;
                bool addRef = false;
                try
                {
                    return ReadFile(AddRef(hFile, ref addRef), lpBufferLocal, length, lpNumberOfBytesReadLocal, lpOverlappedLocal);
                }
                finally
                {
                    Release(hFile, addRef);
                }
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern WAIT_EVENT WaitForSingleObject(HANDLE hHandle, uint dwMilliseconds);

        public static WAIT_EVENT WaitForSingleObject(SafeHandle hHandle, uint dwMilliseconds)
        {
            bool addRef = false;
            try
            {
                return WaitForSingleObject(AddRef(hHandle, ref addRef), dwMilliseconds);
            }
            finally
            {
                Release(hHandle, addRef);
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe WAIT_EVENT WaitForMultipleObjects(uint nCount, HANDLE* lpHandles, BOOL bWaitAll, uint dwMilliseconds);

        public static unsafe WAIT_EVENT WaitForMultipleObjects(ReadOnlySpan<HANDLE> lpHandles, BOOL bWaitAll, uint dwMilliseconds)
        {
            fixed (HANDLE* lpHandlesLocal = lpHandles)
            {
                return WaitForMultipleObjects((uint)lpHandles.Length, lpHandlesLocal, bWaitAll, dwMilliseconds);
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL GetOverlappedResult(HANDLE hFile, NativeOverlapped* lpOverlapped, uint* lpNumberOfBytesTransferred, BOOL bWait);

        public static unsafe BOOL GetOverlappedResult(SafeHandle hFile, in NativeOverlapped lpOverlapped, out uint lpNumberOfBytesTransferred, BOOL bWait)
        {
            fixed (NativeOverlapped* lpOverlappedLocal = &lpOverlapped)
            fixed (uint* lpNumberOfBytesTransferredLocal = &lpNumberOfBytesTransferred)
            {
                bool addRef = false;
                try
                {
                    return GetOverlappedResult(AddRef(hFile, ref addRef), lpOverlappedLocal, lpNumberOfBytesTransferredLocal, bWait);
                }
                finally
                {
                    Release(hFile, addRef);
                }
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL CancelIo(HANDLE hFile);

        public static BOOL CancelIo(SafeHandle hFile)
        {
            bool addRef = false;
            try
            {
                return CancelIo(AddRef(hFile, ref addRef));
            }
            finally
            {
                Release(hFile, addRef);
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL CancelIoEx(HANDLE hFile, NativeOverlapped* lpOverlapped);

        public static unsafe BOOL CancelIoEx(SafeHandle hFile, NativeOverlapped* lpOverlapped)
        {
            bool addRef = false;
            try
            {
                return CancelIoEx(AddRef(hFile, ref addRef), lpOverlapped);
            }
            finally
            {
                Release(hFile, addRef);
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL DeviceIoControl(HANDLE hDevice, uint dwIoControlCode, void* lpInBuffer, uint nInBufferSize, void* lpOutBuffer, uint nOutBufferSize, uint* lpBytesReturned, NativeOverlapped* lpOverlapped);

        public static unsafe BOOL DeviceIoControl(SafeHandle hDevice, uint dwIoControlCode, ReadOnlySpan<byte> lpInBuffer, Span<byte> lpOutBuffer, out uint lpBytesReturned, NativeOverlapped* lpOverlapped)
        {
            fixed (byte* lpInBufferLocal = lpInBuffer)
            fixed (byte* lpOutBufferLocal = lpOutBuffer)
            fixed (uint* lpBytesReturnedLocal = &lpBytesReturned)
            {
                uint inLength = (uint)lpInBuffer.Length, outLength = (uint)lpOutBuffer.Length;
                bool addRef = false;
                try
                {
                    return DeviceIoControl(AddRef(hDevice, ref addRef), dwIoControlCode, lpInBufferLocal, inLength, lpOutBufferLocal, outLength, lpBytesReturnedLocal, lpOverlapped);
                }
                finally
                {
                    Release(hDevice, addRef);
                }
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = "CreateWaitableTimerExW", SetLastError = true)]
        public static extern unsafe HANDLE CreateWaitableTimerEx(SECURITY_ATTRIBUTES* lpTimerAttributes, PCWSTR lpTimerName, uint dwFlags, uint dwDesiredAccess);

        public static unsafe SafeFileHandle CreateWaitableTimerEx(SECURITY_ATTRIBUTES? lpTimerAttributes, string? lpTimerName, uint dwFlags, uint dwDesiredAccess)
        {
            fixed (char* lpTimerNameLocal = lpTimerName)
            {
                SECURITY_ATTRIBUTES lpTimerAttributesLocal = lpTimerAttributes ?? default;
                HANDLE __result = CreateWaitableTimerEx(lpTimerAttributes.HasValue ? &lpTimerAttributesLocal : null, lpTimerNameLocal, dwFlags, dwDesiredAccess);
                return new SafeFileHandle(__result, ownsHandle: true);
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL SetWaitableTimer(HANDLE hTimer, long* lpDueTime, int lPeriod, PTIMERAPCROUTINE? pfnCompletionRoutine, void* lpArgToCompletionRoutine, BOOL fResume);

        public static unsafe BOOL SetWaitableTimer(SafeHandle hTimer, in long lpDueTime, int lPeriod, PTIMERAPCROUTINE? pfnCompletionRoutine, void* lpArgToCompletionRoutine, BOOL fResume)
        {
            fixed (long* lpDueTimeLocal = &lpDueTime)
            {
                bool addRef = false;
                try
                {
                    return SetWaitableTimer(AddRef(hTimer, ref addRef), lpDueTimeLocal, lPeriod, pfnCompletionRoutine, lpArgToCompletionRoutine, fResume);
                }
                finally
                {
                    Release(hTimer, addRef);
                }
            }
        }

        /// <summary>
        /// The generator's SafeHandle marshalling: the handle is kept alive for the length of the call.
        /// </summary>
        private static HANDLE AddRef(SafeHandle handle, ref bool addRef)
        {
            handle.DangerousAddRef(ref addRef);
            return (HANDLE)handle.DangerousGetHandle();
        }

        private static void Release(SafeHandle? handle, bool addRef)
        {
            if (addRef)
            {
                handle!.DangerousRelease();
            }
        }
    }
}
