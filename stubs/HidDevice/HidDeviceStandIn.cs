// Stand-in for HID devices and the Windows device stack (kernel32 overlapped file IO, hid.dll, cfgmgr32) behind
// 009's wrapper interfaces, so that IOLib runs where Windows is not. Devices come from a JSON file (an array of
// DeviceDescription); arrival and removal are raised when the file changes. A device sends each output report back
// as its next input report and keeps each feature report until it is set again. Not used on Windows.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Win32.SafeHandles;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Devices.DeviceAndDriverInstallation;
using Windows.Win32.Devices.HumanInterfaceDevice;
using Windows.Win32.Devices.Properties;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace HidDevice;

public sealed class HidDeviceStandIn : IKernel32, IHidSdi, IHidP, ICfgMgr32, IDisposable
{
    private const int ERROR_INVALID_FUNCTION = 1;
    private const int ERROR_FILE_NOT_FOUND = 2;
    private const int ERROR_CALL_NOT_IMPLEMENTED = 120;
    private const int ERROR_IO_INCOMPLETE = 996;
    private const int ERROR_IO_PENDING = 997;
    private const int ERROR_DEVICE_NOT_CONNECTED = 1167;

    private static readonly JsonSerializerOptions s_jsonOptions = new(JsonSerializerDefaults.Web);

    [ThreadStatic]
    private static int t_lastError;

    private readonly string _devicesFile;
    private readonly FileSystemWatcher _watcher;
    private readonly object _lock = new();
    private readonly object _reloadLock = new();
    private readonly Dictionary<string, StandInDevice> _devicesByPath = new();
    private readonly Dictionary<nint, StandInDevice> _devicesByHandle = new();
    private readonly List<InterfaceRegistration> _interfaceRegistrations = new();
    private readonly ConcurrentDictionary<nint, uint> _completedTransfers = new();
    private nint _lastHandle;

    /// <summary>
    /// Reads the devices from <paramref name="devicesFile"/> and watches it for changes.
    /// </summary>
    public HidDeviceStandIn(string devicesFile)
    {
        _devicesFile = Path.GetFullPath(devicesFile);
        Update(ReadDevicesFile());
        _watcher = new FileSystemWatcher(Path.GetDirectoryName(_devicesFile)!, Path.GetFileName(_devicesFile));
        _watcher.Changed += (_, _) => Reload();
        _watcher.Created += (_, _) => Reload();
        _watcher.Deleted += (_, _) => Reload();
        _watcher.Renamed += (_, _) => Reload();
        _watcher.EnableRaisingEvents = true;
    }

    public void Dispose()
    {
        _watcher.Dispose();
    }

    private List<StandInDevice> ReadDevicesFile()
    {
        if (!File.Exists(_devicesFile))
        {
            return [];
        }

        var descriptions = JsonSerializer.Deserialize<List<DeviceDescription>>(File.ReadAllText(_devicesFile), s_jsonOptions) ?? [];
        return descriptions.Select(description => new StandInDevice(description)).ToList();
    }

    private void Reload()
    {
        lock (_reloadLock)
        {
            try
            {
                Update(ReadDevicesFile());
            }
            catch (Exception ex) when (ex is IOException or JsonException or FormatException or OverflowException)
            {
                // The file is being written or is not valid yet; the watcher reports it again once it changes.
            }
        }
    }

    /// <summary>
    /// Devices are known by their path: a path that leaves the file is removed, one that enters it arrives.
    /// </summary>
    private void Update(List<StandInDevice> devices)
    {
        var wanted = devices.DistinctBy(device => device.Path).ToDictionary(device => device.Path);
        List<StandInDevice> removed, added;
        lock (_lock)
        {
            removed = _devicesByPath.Values.Where(device => !wanted.ContainsKey(device.Path)).ToList();
            added = wanted.Values.Where(device => !_devicesByPath.ContainsKey(device.Path)).ToList();
            foreach (var device in removed)
            {
                _devicesByPath.Remove(device.Path);
                _devicesByHandle.Remove(device.Handle);
            }

            foreach (var device in added)
            {
                device.Handle = ++_lastHandle;
                _devicesByPath.Add(device.Path, device);
                _devicesByHandle.Add(device.Handle, device);
            }
        }

        removed.ForEach(device => Notify(CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINTERFACEREMOVAL, device.Path));
        added.ForEach(device => Notify(CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINTERFACEARRIVAL, device.Path));
    }

    /// <summary>
    /// Calls each registered interface callback with the event data laid out as cfgmgr32 does: the interface class
    /// GUID followed by the zero-terminated symbolic link.
    /// </summary>
    private void Notify(CM_NOTIFY_ACTION action, string path)
    {
        var eventData = new byte[16 + (path.Length + 1) * sizeof(char) + 4];
        MemoryMarshal.Write(eventData, PInvoke.GUID_DEVINTERFACE_HID);
        path.CopyTo(MemoryMarshal.Cast<byte, char>(eventData.AsSpan(16)));

        PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS[] callbacks;
        lock (_lock)
        {
            callbacks = _interfaceRegistrations.Select(registration => registration.Callback).ToArray();
        }

        foreach (var callback in callbacks)
        {
            callback(action, CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE,
                ref Unsafe.As<byte, CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInterface_e__Struct>(ref eventData[0]));
        }
    }

    private StandInDevice? Find(nint handle)
    {
        lock (_lock)
        {
            return _devicesByHandle.GetValueOrDefault(handle);
        }
    }

    private static BOOL Fail(int error)
    {
        t_lastError = error;
        return false;
    }

    /// <summary>
    /// Every transfer completes at once; GetOverlappedResult then reads its byte count under the operation's event.
    /// </summary>
    private BOOL Complete(in NativeOverlapped overlapped, out uint transferred, int count)
    {
        transferred = (uint)count;
        _completedTransfers[overlapped.EventHandle] = transferred;
        return true;
    }

    // cfgmgr32

    CONFIGRET ICfgMgr32.CMGetDeviceInterfaceListSize(out uint bufferLen, in Guid interfaceClassGuid, PWSTR pDeviceId, CM_GET_DEVICE_INTERFACE_LIST_FLAGS flags)
    {
        bufferLen = (uint)DeviceInterfaceList(interfaceClassGuid).Length;
        return CONFIGRET.CR_SUCCESS;
    }

    CONFIGRET ICfgMgr32.CMGetDeviceInterfaceList(in Guid interfaceClassGuid, PWSTR pDeviceId, Memory<char> buffer, uint bufferLen, CM_GET_DEVICE_INTERFACE_LIST_FLAGS flags)
    {
        return CopyList(DeviceInterfaceList(interfaceClassGuid), buffer, bufferLen);
    }

    // The devices file lists HID interfaces only, so there are no USB device instances to list.
    CONFIGRET ICfgMgr32.CMGetDeviceIDListSize(out uint length, string filter, uint flags)
    {
        length = (uint)MultiString([]).Length;
        return CONFIGRET.CR_SUCCESS;
    }

    CONFIGRET ICfgMgr32.CMGetDeviceIDList(string? filter, Memory<char> buffer, uint bufferLen, uint flags)
    {
        return CopyList(MultiString([]), buffer, bufferLen);
    }

    CONFIGRET ICfgMgr32.CMGetDeviceInterfaceProperty(string deviceInterface, in PROPERTYKEY propertyKey, out DEVPROPTYPE propertyType, Span<byte> propertyBuffer, ref uint propertyBufferSize)
    {
        throw new NotSupportedException("The stand-in keeps no device interface properties");
    }

    CONFIGRET ICfgMgr32.CMRegisterNotification_DeviceInterface(CM_NOTIFY_FILTER filter, PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS callback,
        out CM_Unregister_NotificationSafeHandle unregisterHandle, out GCHandle delegateHandle)
    {
        lock (_lock)
        {
            var registration = new InterfaceRegistration(this, callback, ++_lastHandle);
            _interfaceRegistrations.Add(registration);
            unregisterHandle = registration;
        }

        delegateHandle = GCHandle.Alloc(callback);
        return CONFIGRET.CR_SUCCESS;
    }

    CONFIGRET ICfgMgr32.CMRegisterNotification_DeviceInstance(CM_NOTIFY_FILTER filter, PCM_NOTIFY_CALLBACK_DEVICE_INSTANCE_POINTERLESS callback,
        out CM_Unregister_NotificationSafeHandle unregisterHandle, out GCHandle delegateHandle)
    {
        // No USB device instances, so no instance events: the registration holds nothing to release.
        unregisterHandle = new CM_Unregister_NotificationSafeHandle();
        delegateHandle = GCHandle.Alloc(callback);
        return CONFIGRET.CR_SUCCESS;
    }

    private string DeviceInterfaceList(Guid interfaceClassGuid)
    {
        lock (_lock)
        {
            return MultiString(interfaceClassGuid == PInvoke.GUID_DEVINTERFACE_HID ? _devicesByPath.Keys : []);
        }
    }

    /// <summary>
    /// Each item ends in a zero and the list in one more.
    /// </summary>
    private static string MultiString(IEnumerable<string> items)
    {
        return string.Concat(items.Select(item => item + '\0')) + '\0';
    }

    private static CONFIGRET CopyList(string list, Memory<char> buffer, uint bufferLen)
    {
        if (list.Length > bufferLen || list.Length > buffer.Length)
        {
            return CONFIGRET.CR_BUFFER_SMALL;
        }

        list.CopyTo(buffer.Span);
        return CONFIGRET.CR_SUCCESS;
    }

    /// <summary>
    /// Unregisters its interface callback when disposed.
    /// </summary>
    private sealed class InterfaceRegistration(HidDeviceStandIn owner, PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS callback, nint handle)
        : CM_Unregister_NotificationSafeHandle(handle)
    {
        internal PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS Callback { get; } = callback;

        protected override bool ReleaseHandle()
        {
            lock (owner._lock)
            {
                return owner._interfaceRegistrations.Remove(this);
            }
        }
    }

    // hid.dll

    BOOLEAN IHidSdi.HidD_GetAttributes(SafeHandle hidDeviceObject, out HIDD_ATTRIBUTES attributes)
    {
        var device = Find(hidDeviceObject.DangerousGetHandle());
        attributes = new HIDD_ATTRIBUTES
        {
            Size = (uint)Marshal.SizeOf<HIDD_ATTRIBUTES>(),
            VendorID = device?.Vid ?? 0,
            ProductID = device?.Pid ?? 0,
            VersionNumber = device?.Description.VersionNumber ?? 0,
        };
        return device != null;
    }

    /// <summary>
    /// The preparsed data is the device's handle number, which HidP_GetCaps looks the device up by.
    /// </summary>
    BOOLEAN IHidSdi.HidD_GetPreparsedData(SafeHandle hidDeviceObject, out PHIDP_PREPARSED_DATA preparsedData)
    {
        var device = Find(hidDeviceObject.DangerousGetHandle());
        preparsedData = new PHIDP_PREPARSED_DATA(device?.Handle ?? 0);
        return device != null;
    }

    BOOLEAN IHidSdi.HidD_FreePreparsedData(PHIDP_PREPARSED_DATA preparsedData)
    {
        return true;
    }

    BOOLEAN IHidSdi.HidD_GetProductString(SafeHandle hidDeviceObject, Memory<char> buffer)
    {
        var productName = Find(hidDeviceObject.DangerousGetHandle())?.Description.ProductName;
        if (productName == null || productName.Length >= buffer.Length)
        {
            return false;
        }

        (productName + '\0').CopyTo(buffer.Span);
        return true;
    }

    NTSTATUS IHidP.HidP_GetCaps(PHIDP_PREPARSED_DATA preparsedData, out HIDP_CAPS capabilities)
    {
        capabilities = default;
        var device = Find(preparsedData.Value);
        if (device == null)
        {
            return new NTSTATUS(unchecked((int)0xC0110001)); // HIDP_STATUS_INVALID_PREPARSED_DATA
        }

        capabilities.Usage = device.Usage;
        capabilities.UsagePage = device.UsagePage;
        capabilities.InputReportByteLength = device.Description.InputReportSize;
        capabilities.OutputReportByteLength = device.Description.OutputReportSize;
        capabilities.FeatureReportByteLength = device.Description.FeatureReportSize;
        return new NTSTATUS(0x00110000); // HIDP_STATUS_SUCCESS
    }

    // kernel32

    /// <summary>
    /// The handle is not owned: its number names a device here, not an OS handle, so disposing it closes nothing.
    /// </summary>
    SafeFileHandle IKernel32.CreateFile(string lpFileName, uint dwDesiredAccess, FILE_SHARE_MODE dwShareMode, SECURITY_ATTRIBUTES? lpSecurityAttributes,
        FILE_CREATION_DISPOSITION dwCreationDisposition, FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes, SafeHandle? hTemplateFile)
    {
        lock (_lock)
        {
            if (_devicesByPath.TryGetValue(lpFileName, out var device))
            {
                return new SafeFileHandle(device.Handle, ownsHandle: false);
            }
        }

        Fail(ERROR_FILE_NOT_FOUND);
        return new SafeFileHandle(-1, ownsHandle: false);
    }

    /// <summary>
    /// A real event, since HidInfo takes ownership of the handle and waits on it.
    /// </summary>
    HANDLE IKernel32.CreateEvent(BOOL manualReset, BOOL initialState, PCWSTR name)
    {
        var waitHandle = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
        var handle = waitHandle.SafeWaitHandle.DangerousGetHandle();
        waitHandle.SafeWaitHandle.SetHandleAsInvalid();
        return (HANDLE)handle;
    }

    /// <summary>
    /// The device sends an output report back as its next input report.
    /// </summary>
    BOOL IKernel32.WriteFile(SafeHandle hFile, Memory<byte> buffer, out uint numberOfBytesWritten, ref NativeOverlapped overlapped)
    {
        numberOfBytesWritten = 0;
        var device = Find(hFile.DangerousGetHandle());
        if (device == null)
        {
            return Fail(ERROR_DEVICE_NOT_CONNECTED);
        }

        var size = device.Description.OutputReportSize;
        var answer = new byte[device.Description.InputReportSize];
        buffer.Span[..Math.Min(size, answer.Length)].CopyTo(answer);
        lock (device)
        {
            device.InputReports.Enqueue(answer);
        }

        return Complete(overlapped, out numberOfBytesWritten, size);
    }

    /// <summary>
    /// With no input report waiting, the read stays pending (ERROR_IO_PENDING) until HidInfo's wait times out and
    /// cancels it.
    /// </summary>
    BOOL IKernel32.ReadFile(SafeHandle hFile, Memory<byte> buffer, out uint numberOfBytesRead, ref NativeOverlapped overlapped)
    {
        numberOfBytesRead = 0;
        var device = Find(hFile.DangerousGetHandle());
        if (device == null)
        {
            return Fail(ERROR_DEVICE_NOT_CONNECTED);
        }

        byte[]? report;
        lock (device)
        {
            device.InputReports.TryDequeue(out report);
        }

        if (report == null)
        {
            return Fail(ERROR_IO_PENDING);
        }

        report.CopyTo(buffer);
        return Complete(overlapped, out numberOfBytesRead, report.Length);
    }

    /// <summary>
    /// Feature reports are kept under their report id (byte 0). A transfer counts FeatureReportSize - 1 bytes, as
    /// HidInfo expects of the HID driver.
    /// </summary>
    BOOL IKernel32.DeviceIoControl(SafeFileHandle hDevice, uint ioControlCode, Memory<byte> inBuffer, Memory<byte> outBuffer, out uint bytesReturned, ref NativeOverlapped overlapped)
    {
        bytesReturned = 0;
        var device = Find(hDevice.DangerousGetHandle());
        if (device == null)
        {
            return Fail(ERROR_DEVICE_NOT_CONNECTED);
        }

        var size = device.Description.FeatureReportSize;
        if (size == 0 || ioControlCode is not (IKernel32.IOCTL_HID_SET_FEATURE or IKernel32.IOCTL_HID_GET_FEATURE))
        {
            return Fail(ERROR_INVALID_FUNCTION);
        }

        lock (device)
        {
            if (ioControlCode == IKernel32.IOCTL_HID_SET_FEATURE)
            {
                device.FeatureReports[inBuffer.Span[0]] = inBuffer[..size].ToArray();
            }
            else if (device.FeatureReports.TryGetValue(outBuffer.Span[0], out var report))
            {
                report.CopyTo(outBuffer);
            }
            else
            {
                outBuffer.Span[1..size].Clear();
            }
        }

        return Complete(overlapped, out bytesReturned, size - 1);
    }

    BOOL IKernel32.GetOverlappedResult(SafeFileHandle fileHandle, in NativeOverlapped overlapped, out uint numBytesWritten, BOOL wait)
    {
        if (_completedTransfers.TryRemove(overlapped.EventHandle, out numBytesWritten))
        {
            return true;
        }

        return Fail(ERROR_IO_INCOMPLETE);
    }

    // A pending read is never filled later, so cancelling it ends it at once, and so does the wait that follows.
    BOOL IKernel32.CancelIo(SafeFileHandle fileHandle) => true;

    BOOL IKernel32.CancelIoEx(SafeFileHandle fileHandle) => true;

    WAIT_EVENT IKernel32.WaitForSingleObject(SafeHandle handle, uint timeout) => WAIT_EVENT.WAIT_OBJECT_0;

    WAIT_EVENT IKernel32.WaitForMultipleObjects(IEnumerable<SafeHandle> handles, BOOL waitAll, uint timeoutMs) => WAIT_EVENT.WAIT_OBJECT_0;

    int IKernel32.GetLastWin32Error() => t_lastError;

    /// <summary>
    /// No high-resolution timer: TimeUtils reports the failure and HidInfo falls back to a plain sleep.
    /// </summary>
    SafeFileHandle IKernel32.CreateWaitableTimerEx(SECURITY_ATTRIBUTES? securityAttributes, uint flags, uint desiredAccess)
    {
        Fail(ERROR_CALL_NOT_IMPLEMENTED);
        return new SafeFileHandle(-1, ownsHandle: false);
    }

    BOOL IKernel32.SetWaitableTimer(SafeHandle timerHandle, in FILETIME dueTime, int period, BOOL resume) => Fail(ERROR_CALL_NOT_IMPLEMENTED);
}
