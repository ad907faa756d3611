/*
 * Forwards Configuration Manager calls to the generated PInvoke methods behind ICfgMgr32: listing
 * device instance IDs and device interfaces, reading an interface property and registering
 * plug-and-play notifications. List calls come in pairs: the size call gives a length in chars,
 * and the list call fills a caller-owned Memory<char> of that length, pinned only for the duration
 * of the call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Devices.DeviceAndDriverInstallation;
using Windows.Win32.Devices.Properties;
using Windows.Win32.Foundation;
using PROPERTYKEY = Windows.Win32.Foundation.PROPERTYKEY;

namespace SteelSeries.GG.DeviceIO.WindowsAPI;

[ExcludeFromCodeCoverage]
internal class CfgMgr32Wrapper : ICfgMgr32
{
    CONFIGRET ICfgMgr32.CMGetDeviceIDListSize(out uint length, [Optional] string filter, uint flags)
    {
        return PInvoke.CM_Get_Device_ID_List_Size(out length, filter, flags);
    }

    /// <summary>
    /// The result is a multi-string (PZZWSTR): IDs separated by nulls and ended by an extra null,
    /// with bufferLen counted in chars.
    /// </summary>
    unsafe CONFIGRET ICfgMgr32.CMGetDeviceIDList([Optional] string? filter, Memory<char> buffer, uint bufferLen, uint flags)
    {
        var bufferSpan = buffer.Span;
        fixed (char* pBuffer = &bufferSpan.GetPinnableReference())
        {
            return PInvoke.CM_Get_Device_ID_List(filter, new PZZWSTR(pBuffer), bufferLen, flags);
        }
    }

    CONFIGRET ICfgMgr32.CMGetDeviceInterfaceListSize(out uint bufferLen, in Guid interfaceClassGuid, PWSTR pDeviceId, CM_GET_DEVICE_INTERFACE_LIST_FLAGS flags)
    {
        return PInvoke.CM_Get_Device_Interface_List_Size(out bufferLen, interfaceClassGuid, pDeviceId, flags);
    }

    unsafe CONFIGRET ICfgMgr32.CMGetDeviceInterfaceList(in Guid interfaceClassGuid, PWSTR pDeviceId, Memory<char> buffer, uint bufferLen, CM_GET_DEVICE_INTERFACE_LIST_FLAGS flags)
    {
        var bufferSpan = buffer.Span;
        fixed (char* pBuffer = &bufferSpan.GetPinnableReference())
        {
            return PInvoke.CM_Get_Device_Interface_List(interfaceClassGuid, pDeviceId, new PZZWSTR(pBuffer), bufferLen, flags);
        }
    }

    CONFIGRET ICfgMgr32.CMGetDeviceInterfaceProperty(string deviceInterface, in PROPERTYKEY propertyKey, out DEVPROPTYPE propertyType, [Optional] Span<byte> propertyBuffer,
        ref uint propertyBufferSize)
    {
        // PROPERTYKEY and DEVPROPKEY carry the same fmtid and pid pair, so the key is copied field
        // by field into the native type; the trailing 0u is the flags argument.
        var nativeKey = new DEVPROPKEY { fmtid = propertyKey.fmtid, pid = propertyKey.pid };
        return PInvoke.CM_Get_Device_Interface_Property(deviceInterface, nativeKey, out propertyType, propertyBuffer, ref propertyBufferSize, 0u);
    }

    unsafe CONFIGRET ICfgMgr32.CMRegisterNotification_DeviceInterface(CM_NOTIFY_FILTER filter, PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS callback, out CM_Unregister_NotificationSafeHandle unregisterHandle, out GCHandle delegateHandle)
    {
        var delegateCallback = new PCM_NOTIFY_CALLBACK((_, _, action, eventDataPtr, _) =>
        {
            // AsRef views the native event data in place rather than copying it. This keeps the
            // variable-length symbolic link, which runs past the declared struct size, readable
            // through the ref.
            ref var eventData = ref Unsafe.AsRef<CM_NOTIFY_EVENT_DATA>(eventDataPtr);
            var filterType = eventData.FilterType;

            fixed (void* pEventDataUnion = &eventData.u)
            {
                // Every member of the union starts at offset 0, so the union's address is read
                // directly as the device interface member.
                ref var deviceInterfaceEvent = ref Unsafe.AsRef<CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInterface_e__Struct>(pEventDataUnion);
                return callback(action, filterType, ref deviceInterfaceEvent);
            }
        });

        // Native code keeps only a function pointer to this delegate; the GCHandle stops the
        // garbage collector from freeing it while notifications can still arrive.
        delegateHandle = GCHandle.Alloc(delegateCallback);
        // filter is a by-value copy, so this sets the type only in what is sent to native code,
        // overriding whatever the caller set.
        filter.FilterType = CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE;

        return PInvoke.CM_Register_Notification(filter, null, delegateCallback, out unregisterHandle);
    }

    unsafe CONFIGRET ICfgMgr32.CMRegisterNotification_DeviceInstance(CM_NOTIFY_FILTER filter, PCM_NOTIFY_CALLBACK_DEVICE_INSTANCE_POINTERLESS callback, out CM_Unregister_NotificationSafeHandle unregisterHandle,
        out GCHandle delegateHandle)
    {
        // Same shape as the interface registration, but the union is read as the device instance
        // member carrying the instance ID.
        var delegateCallback = new PCM_NOTIFY_CALLBACK((_, _, action, eventDataPtr, _) =>
        {
            ref var eventData = ref Unsafe.AsRef<CM_NOTIFY_EVENT_DATA>(eventDataPtr);
            var filterType = eventData.FilterType;

            fixed (void* pEventDataUnion = &eventData.u)
            {
                ref var deviceInstanceEvent = ref Unsafe.AsRef<CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInstance_e__Struct>(pEventDataUnion);
                return callback(action, filterType, ref deviceInstanceEvent);
            }
        });

        delegateHandle = GCHandle.Alloc(delegateCallback);
        filter.FilterType = CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINSTANCE;

        return PInvoke.CM_Register_Notification(filter, null, delegateCallback, out unregisterHandle);
    }
}
