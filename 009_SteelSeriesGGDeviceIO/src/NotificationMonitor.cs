/*
 * Turns Windows configuration-manager notifications into three managed events. BeginListening
 * registers one callback for the HID device-interface class, whose arrivals and removals raise
 * PathAdded and PathRemoved with the symbolic link. It registers a second callback for all device
 * instances, which raises the argument-less UsbDevicesChanged when an instance whose ID starts
 * with USB\ is started or removed. Each registration yields a handle that unregisters on disposal
 * and a GCHandle that StopListening frees afterward. Dispose runs StopListening too.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using Microsoft.Win32.SafeHandles;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;
using Windows.Win32;
using Windows.Win32.Devices.DeviceAndDriverInstallation;

namespace SteelSeries.GG.DeviceIO
{
    internal sealed class NotificationMonitor : INotificationMonitor, IDisposable
    {
        /// <summary>
        /// Only instance IDs starting with this prefix raise UsbDevicesChanged. Other device
        /// instances are ignored.
        /// </summary>
        private static readonly string s_usbInstancePrefix = @"USB\";

        private readonly ICfgMgr32 _cfgMgr;
        private readonly IDeviceQueries _deviceQueries;
        /// <summary>
        /// Each registration handle is paired with the GCHandle on the next line. StopListening
        /// releases both members of a pair together.
        /// </summary>
        private CM_Unregister_NotificationSafeHandle? _safeHandleDeviceInterfaceNotifications;
        private GCHandle _gcDelegateHandleInterface = default;
        private CM_Unregister_NotificationSafeHandle? _safeHandleDeviceInstanceNotifications;
        private GCHandle _gcDelegateHandleInstance = default;

        public event EventHandler<PathAddedEventArgs>? PathAdded;
        public event EventHandler<PathRemovedEventArgs>? PathRemoved;
        public event EventHandler? UsbDevicesChanged;

        public NotificationMonitor(ICfgMgr32 cfgMgr, IDeviceQueries deviceQueries)
        {
            _cfgMgr = cfgMgr;
            _deviceQueries = deviceQueries;
        }

        public void BeginListening()
        {
            CM_NOTIFY_FILTER filterDeviceInterface = new()
            {
                cbSize = (uint)Marshal.SizeOf(typeof(CM_NOTIFY_FILTER)),
                Flags = 0,
                FilterType = CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE,
                u = new CM_NOTIFY_FILTER._u_e__Union()
                {
                    DeviceInterface = new CM_NOTIFY_FILTER._u_e__Union._DeviceInterface_e__Struct()
                    {
                        ClassGuid = PInvoke.GUID_DEVINTERFACE_HID
                    }
                },
            };

            CM_NOTIFY_FILTER filterDeviceInstance = new()
            {
                cbSize = (uint)Marshal.SizeOf(typeof(CM_NOTIFY_FILTER)),
                Flags = CM_NOTIFY_FILTER_FLAGS.CM_NOTIFY_FILTER_FLAG_ALL_DEVICE_INSTANCES, // modifies future device instance removal events to include future devices (not just currently connected ones)
                FilterType = CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINSTANCE,
            };

            // The callbacks are instance methods, and the registration returns a GCHandle for each
            // one. Those handles are kept in fields until StopListening.
            PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS interfaceCallback = CMNotifyCallback_HidInterface;
            PCM_NOTIFY_CALLBACK_DEVICE_INSTANCE_POINTERLESS instanceCallback = CMNotifyCallback_Instance;

            var resultDeviceInterface = _cfgMgr.CMRegisterNotification_DeviceInterface(filterDeviceInterface, interfaceCallback, out _safeHandleDeviceInterfaceNotifications, out _gcDelegateHandleInterface);
            if (resultDeviceInterface != CONFIGRET.CR_SUCCESS)
            {
                // The exception reaches IOLib.Initialize, which wraps it as an initialization
                // failure.
                throw new InvalidOperationException("Unable to register for device interface changes");
            }

            var resultDeviceInstance = _cfgMgr.CMRegisterNotification_DeviceInstance(filterDeviceInstance, instanceCallback, out _safeHandleDeviceInstanceNotifications, out _gcDelegateHandleInstance);
            if (resultDeviceInstance != CONFIGRET.CR_SUCCESS)
            {
                throw new InvalidOperationException("Unable to register for device instance changes");
            }

            return;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopListening();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: the handles are nulled and IsAllocated is checked, so a second
        /// call or a call before BeginListening does nothing.
        /// </summary>
        public void StopListening()
        {
            // Each registration is disposed before its GCHandle is freed, so the callback delegate
            // is not released while the registration can still invoke it.
            _safeHandleDeviceInterfaceNotifications?.Dispose();
            _safeHandleDeviceInterfaceNotifications = null;
            if (_gcDelegateHandleInterface.IsAllocated)
            {
                _gcDelegateHandleInterface.Free();
            }

            _safeHandleDeviceInstanceNotifications?.Dispose();
            _safeHandleDeviceInstanceNotifications = null;
            if (_gcDelegateHandleInstance.IsAllocated)
            {
                _gcDelegateHandleInstance.Free();
            }
        }

        /// <summary>
        /// Every exit returns 0, which is success, so ignored or filtered notifications are never
        /// reported back as errors.
        /// </summary>
        internal uint CMNotifyCallback_HidInterface(CM_NOTIFY_ACTION action, CM_NOTIFY_FILTER_TYPE filterType, ref CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInterface_e__Struct eventData)
        {
            if (filterType != CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE)
            {
                return 0; // CR_SUCCESS = 0
            }

            if (eventData.ClassGuid != PInvoke.GUID_DEVINTERFACE_HID)
            {
                return 0; // not something we're interested in, but best to not report errors unnecessarily
            }

            // An empty link leaves nothing to identify the device, so the notification is dropped.
            var symbolicLink = NullTerminatedInlineArrayToString(ref eventData.SymbolicLink);
            if (string.IsNullOrEmpty(symbolicLink))
            {
                return 0;
            }

            switch (action)
            {
                case CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINTERFACEARRIVAL:
                    // Arrivals are classed as Bluetooth or plain HID by asking the device queries
                    // about the link. Removals carry only the path.
                    DeviceConnectionType connectionType = _deviceQueries.IsBluetooth(symbolicLink) ? DeviceConnectionType.Bluetooth : DeviceConnectionType.Hid;
                    OnPathAdded(symbolicLink, connectionType);
                    break;
                case CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINTERFACEREMOVAL:
                    OnPathRemoved(symbolicLink);
                    break;
            }

            return 0; // CR_SUCCESS = 0
        }

        /// <summary>
        /// Also always returns 0. The instance ID itself is not passed on, because listeners rescan
        /// all USB instances instead.
        /// </summary>
        internal uint CMNotifyCallback_Instance(CM_NOTIFY_ACTION action, CM_NOTIFY_FILTER_TYPE filterType, ref CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInstance_e__Struct eventData)
        {
            if (filterType != CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEINSTANCE)
            {
                return 0; // CR_SUCCESS = 0
            }

            var instanceId = NullTerminatedInlineArrayToString(ref eventData.InstanceId);
            if (string.IsNullOrEmpty(instanceId))
            {
                return 0;
            }

            if (!instanceId.StartsWith(s_usbInstancePrefix))
            {
                return 0; // strings USB and USB\ are reserved according to MSDN
            }

            switch (action)
            {
                // Arrival and removal of USB device instances is noisy.
                // However it's almost the only way to catch all USB device removals. Notifications from the device interface
                // GUID seem to not report removals for HID devices.
                // So we report all USB device changes and let the listener select the relevant devices.
                case CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINSTANCEREMOVED:
                // Started and removed share one event. All other instance actions fall through and
                // are ignored.
                case CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICEINSTANCESTARTED:
                    OnUsbDevicesChanged();
                    break;
            }

            return 0; // CR_SUCCESS = 0
        }

        /// <summary>
        /// Counts characters up to the first NUL and copies exactly that many, so "ABC" followed by
        /// a NUL becomes "ABC". The scan relies on the buffer containing a terminator.
        /// </summary>
        private static string NullTerminatedInlineArrayToString(ref Windows.Win32.VariableLengthInlineArray<char, ushort> arr)
        {
            var length = 0;
            while (arr[length] != '\0')
            {
                length++;
            }
            return arr.AsSpan(length).ToString();
        }

        private void OnPathAdded(string path, DeviceConnectionType connectionType)
        {
            var eventArgs = new PathAddedEventArgs(path, connectionType);
            PathAdded?.Invoke(this, eventArgs);
        }

        private void OnPathRemoved(string path)
        {
            var eventArgs = new PathRemovedEventArgs(path);
            PathRemoved?.Invoke(this, eventArgs);
        }

        private void OnUsbDevicesChanged()
        {
            UsbDevicesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
