using Windows.Win32.Devices.DeviceAndDriverInstallation;

using static Windows.Win32.PInvoke;

namespace SteelSeries.GG.DeviceIO.WindowsAPI.InternalInterfaces;


// Pointerless notification callback for device instance events
// The event data is passed by ref instead of through a pointer
public delegate uint PCM_NOTIFY_CALLBACK_DEVICE_INSTANCE_POINTERLESS(
    CM_NOTIFY_ACTION action,
    CM_NOTIFY_FILTER_TYPE filterType,
    ref CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInstance_e__Struct eventData);

// Interface version
public delegate uint PCM_NOTIFY_CALLBACK_DEVICE_INTERFACE_POINTERLESS(
    CM_NOTIFY_ACTION action,
    CM_NOTIFY_FILTER_TYPE filterType,
    ref CM_NOTIFY_EVENT_DATA._u_e__Union._DeviceInterface_e__Struct eventData);
