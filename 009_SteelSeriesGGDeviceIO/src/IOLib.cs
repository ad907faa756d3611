/*
 * Keeps the live set of HID device interfaces, indexed both by path and by the ID the factory
 * assigns, and routes I/O and exclusive-lock requests to them by ID. Initialize applies the filter
 * parameters, hooks the notification monitor's three events and starts listening. It then
 * enumerates USB instance IDs and HID paths. The same add and remove helpers serve both this
 * initial scan and later notifications. Paths rejected by the filter are remembered so they are
 * not rebuilt, and connect or disconnect events are raised only after initialization completes.
 * Unload reverses all of this so Initialize can run again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.Logging;

namespace SteelSeries.GG.DeviceIO
{
    internal sealed class IOLib : IIOLib, IDisposable
    {
        /// <summary>
        /// Gates GetDevices, suppresses connect and disconnect events during the initial scan, and
        /// makes Unload a no-op when nothing was set up.
        /// </summary>
        private bool _initialized = false;

        private readonly IDeviceQueries _deviceQueries;
        private readonly IDeviceFilter _deviceFilter;
        /// <summary>
        /// Kept in step with _devicesByUniqueId: adding writes the ID map first, and removing takes
        /// the path entry first.
        /// </summary>
        private readonly ConcurrentDictionary<string, IHidInfo> _devicesByPath = new();
        private readonly ConcurrentDictionary<long, IHidInfo> _devicesByUniqueId = new();
        /// <summary>
        /// Holds paths the filter rejected. These are skipped on every later add attempt and
        /// cleared only by Unload.
        /// </summary>
        private readonly ConcurrentBag<string> _filteredDevicePaths = new();
        private readonly IHidInfoFactory _hidInfoFactory;
        private readonly ILogger _logger;
        private readonly INotificationMonitor _notificationMonitor;

        /// <summary>
        /// Holds the previous snapshot of USB instance IDs, which RefreshUSBDevices diffs against.
        /// It is replaced whole, always under _usbDeviceInstanceLock.
        /// </summary>
        private List<string> _cachedUsbDeviceInstanceIds = new();
        private readonly object _usbDeviceInstanceLock = new();

        public IOLib(IDeviceFilter filter, IDeviceQueries deviceQueries, IHidInfoFactory hidInfoFactory, ILogger logger, INotificationMonitor notificationMonitor)
        {
            _deviceFilter = filter;
            _deviceQueries = deviceQueries;
            _hidInfoFactory = hidInfoFactory;
            _logger = logger;
            _notificationMonitor = notificationMonitor;
        }

        public ICollection<DeviceInfo> Initialize(DeviceFilterParams deviceFilterParams)
        {
            try
            {
                // Even this exception is caught below and rethrown as the inner exception of a
                // second InitializationFailedException.
                if (_initialized)
                {
                    throw new InitializationFailedException("iolib is already initialized");
                }

                _deviceFilter.SetDeviceFilterParams(deviceFilterParams);

                _notificationMonitor.PathAdded += this.PathAdded;
                _notificationMonitor.PathRemoved += this.PathRemoved;
                _notificationMonitor.UsbDevicesChanged += this.UsbDevicesChanged;

                // Listening starts before the scans, so a device that arrives mid-scan is still
                // delivered. The duplicate-path check in TryAddDeviceWithPath drops the repeat.
                _notificationMonitor.BeginListening();

                RefreshUSBDevices();
                AddConnectedHidDevices();

                // Set only after both scans, so devices found at startup raise no connected events
                // and reach the caller through the returned list instead.
                _initialized = true;

                return GetDevices();
            }
            catch (Exception ex)
            {
                throw new InitializationFailedException("initialization failed", ex);
            }
        }

        public void Unload()
        {
            if (!_initialized)
            {
                return;
            }

            _notificationMonitor.PathAdded -= this.PathAdded;
            _notificationMonitor.PathRemoved -= this.PathRemoved;
            _notificationMonitor.UsbDevicesChanged -= this.UsbDevicesChanged;
            _notificationMonitor.StopListening();

            // Removes key by key with TryRemove, so a device taken out concurrently by a removal
            // notification is not disposed twice.
            foreach (var devicePath in _devicesByPath.Keys)
            {
                if (_devicesByPath.TryRemove(devicePath, out var device))
                {
                    device.Dispose();
                }
            }

            // Needed for the ID map because the loop above only empties the path map.
            _devicesByPath.Clear();
            _devicesByUniqueId.Clear();
            _filteredDevicePaths.Clear();
            lock (_usbDeviceInstanceLock)
            {
                // An empty snapshot makes the next Initialize treat every connected USB instance
                // as new.
                _cachedUsbDeviceInstanceIds = new List<string>();
            }

            _initialized = false;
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
                Unload();
            }
        }

        /// <summary>
        /// Returns a fresh list, so later connects and disconnects do not change what the caller
        /// already holds.
        /// </summary>
        public ICollection<DeviceInfo> GetDevices()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("iolib is not initialized");
            }

            var devices = new List<DeviceInfo>();
            devices.AddRange(_devicesByPath.Values.Select(d => d.GetDeviceInfo()));
            return devices;
        }

        /// <summary>
        /// An unknown ID is reported as a PathError result rather than thrown. Device errors are
        /// logged at debug level and still returned to the caller.
        /// </summary>
        public HidIOResult HidIO(long uniqueId, DeviceChunk[] chunks, CancellationToken cancellationToken = default)
        {
            if (!_devicesByUniqueId.TryGetValue(uniqueId, out var device))
            {
                return new HidIOResult(HidIOResultType.PathError, $"Device with uniqueId {uniqueId} not found");
            }

            var result = device!.IO(chunks, cancellationToken);

            if (result.IsError())
            {
                _logger.Debug(result.ToString());
            }

            return result;
        }

        /// <summary>
        /// Unlike HidIO, an unknown ID here throws NoSuchDeviceException.
        /// </summary>
        public IExclusiveDeviceLock TryGetDeviceExclusiveLock(long uniqueId, int timeoutMs)
        {
            if (!_devicesByUniqueId.TryGetValue(uniqueId, out var hidInfo))
            {
                // All of current code base checks whether the device is connected
                // before requesting the lock, so this should never happen
                throw new NoSuchDeviceException($"Device with unique ID {uniqueId} not found");
            }

            return new ExclusiveDeviceLock(hidInfo, timeoutMs);
        }

        public event EventHandler<DeviceInterfaceConnectedEventArgs>? DeviceInterfaceConnected;
        public event EventHandler<DeviceInterfaceDisconnectedEventArgs>? DeviceInterfaceDisconnected;

        internal void AddConnectedHidDevices()
        {
            var devicePaths = _deviceQueries.GetHidDevicePaths();
            foreach ((string devicePath, bool isBluetooth) in devicePaths)
            {
                var type = isBluetooth ? DeviceConnectionType.Bluetooth : DeviceConnectionType.Hid;
                TryAddDeviceWithPath(type, devicePath);
            }
        }

        // This method is necessary because we don't know whether a USB device is a HID device until we actually open it
        internal void RefreshUSBDevices()
        {
            // The lock serializes the startup refresh with refreshes triggered by
            // UsbDevicesChanged, so each diff runs against a consistent snapshot.
            lock (_usbDeviceInstanceLock)
            {
                var connectedUsbDeviceInstanceIds = _deviceQueries.GetUsbDeviceInstanceIds();

                // With a snapshot of {A, B} and a current set of {B, C}, C is added, A is removed
                // and B is left alone.
                var newDevicePaths = connectedUsbDeviceInstanceIds.Except(_cachedUsbDeviceInstanceIds);
                var removedDevicePaths = _cachedUsbDeviceInstanceIds.Except(connectedUsbDeviceInstanceIds);

                foreach (var devicePath in newDevicePaths)
                {
                    // USB instance IDs are passed as paths with an Unknown type. If the factory
                    // cannot open one, it builds the device from the parsed path text.
                    TryAddDeviceWithPath(DeviceConnectionType.Unknown, devicePath);
                }

                foreach (var devicePath in removedDevicePaths)
                {
                    TryRemoveDeviceWithPath(devicePath);
                }

                _cachedUsbDeviceInstanceIds = connectedUsbDeviceInstanceIds;
            }
        }

        /// <summary>
        /// Does nothing when the path is already present or was previously rejected. A rejected
        /// path is never rechecked until Unload.
        /// </summary>
        internal void TryAddDeviceWithPath(DeviceConnectionType type, string path)
        {
            if (_filteredDevicePaths.Contains(path) || _devicesByPath.ContainsKey(path))
            {
                return;
            }
            // The factory always returns an object, so the filter decides on either fully queried
            // data or path-parsed data.
            var hidInfo = _hidInfoFactory.Create(type, path);
            if (_deviceFilter.CheckFilter(hidInfo))
            {
                var uniqueIdAdded = _devicesByUniqueId.TryAdd(hidInfo.GetDeviceInfo().UniqueId, hidInfo);
                System.Diagnostics.Debug.Assert(uniqueIdAdded, "unique id was already found, which shouldn't be possible");
                // The connected event fires only when this call actually inserted the path and
                // initialization has completed.
                if (_devicesByPath.TryAdd(path, hidInfo) && _initialized)
                {
                    OnDeviceInterfaceConnected(hidInfo.GetDeviceInfo());
                }
            }
            else
            {
                _filteredDevicePaths.Add(path);
            }
        }

        /// <summary>
        /// The event is raised before the device leaves the ID map and before it is disposed, so
        /// handlers still see a live entry.
        /// </summary>
        internal void TryRemoveDeviceWithPath(string path)
        {
            if (_devicesByPath.TryRemove(path, out var hidInfo))
            {
                if (_initialized)
                {
                    OnDeviceInterfaceDisconnected(hidInfo.GetDeviceInfo());
                }
                _devicesByUniqueId.TryRemove(hidInfo.GetDeviceInfo().UniqueId, out var _);
                hidInfo.Dispose();
            }
        }

        private void OnDeviceInterfaceConnected(DeviceInfo deviceInfo)
        {
            var eventArgs = new DeviceInterfaceConnectedEventArgs(deviceInfo);
            DeviceInterfaceConnected?.Invoke(this, eventArgs);
        }

        private void OnDeviceInterfaceDisconnected(DeviceInfo deviceInfo)
        {
            var eventArgs = new DeviceInterfaceDisconnectedEventArgs(deviceInfo);
            DeviceInterfaceDisconnected?.Invoke(this, eventArgs);
        }

        private void PathAdded(object? sender, PathAddedEventArgs eventArgs)
        {
            TryAddDeviceWithPath(eventArgs.ConnectionType, eventArgs.Path);
        }

        private void PathRemoved(object? sender, PathRemovedEventArgs eventArgs)
        {
            TryRemoveDeviceWithPath(eventArgs.Path);
        }

        /// <summary>
        /// These three handlers run on notification-monitor callbacks and feed the same add, remove
        /// and refresh logic used at startup.
        /// </summary>
        private void UsbDevicesChanged(object? sender, EventArgs eventArgs)
        {
            RefreshUSBDevices();
        }
    }
}
