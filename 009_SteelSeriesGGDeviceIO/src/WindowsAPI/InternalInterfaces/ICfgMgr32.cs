/*
 * Gives the Configuration Manager calls managed-friendly shapes. List buffers are Memory<char>
 * with a separate length in chars, and property buffers are Span<byte>. Notification callbacks
 * receive the event-data union member by reference instead of a raw pointer. The register methods
 * also return a GCHandle, which should be freed only after the unregister handle is disposed so no
 * callback reaches a released delegate.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Devices.DeviceAndDriverInstallation;
using Windows.Win32.Devices.Properties;
using Windows.Win32.Foundation;

namespace SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;

public interface ICfgMgr32
{
    CONFIGRET CMGetDeviceIDListSize(out uint length, [Optional] string filter, uint flags);
    CONFIGRET CMGetDeviceIDList([Optional] string? filter, Memory<char> buffer, uint bufferLen, uint flags);
    CONFIGRET CMGetDeviceInterfaceListSize(out uint bufferLen, in Guid interfaceClassGuid, PWSTR pDeviceId, CM_GET_DEVICE_INTERFACE_LIST_FLAGS flags);
    CONFIGRET CMGetDeviceInterfaceList(in Guid interfaceClassGuid, PWSTR pDeviceId, Memory<char> buffer, uint bufferLen, CM_GET_DEVICE_INTERFACE_LIST_FLAGS flags);
    /// <summary>
    /// An empty propertyBuffer with propertyBufferSize 0 makes the native call report the needed
    /// byte count in propertyBufferSize.
    /// </summary>
    CONFIGRET CMGetDeviceInterfaceProperty(string deviceInterface, in PROPERTYKEY propertyKey, out DEVPROPTYPE propertyType, [Optional] Span<byte> propertyBuffer, ref uint propertyBufferSize);

    CONFIGRET CMRegisterNotification_DeviceInterface(
        CM_NOTIFY_FILTER filter,
        PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS callback,
        out CM_Unregister_NotificationSafeHandle unregisterHandle,
        out GCHandle delegateHandle);

    CONFIGRET CMRegisterNotification_DeviceInstance(
        CM_NOTIFY_FILTER filter,
        PCM_NOTIFY_CALLBACK_DEVICE_INSTANCE_POINTERLESS callback,
        out CM_Unregister_NotificationSafeHandle unregisterHandle,
        out GCHandle delegateHandle);
}
