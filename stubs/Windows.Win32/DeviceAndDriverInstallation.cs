// Stands in for the Microsoft.Windows.CsWin32 generator's output (not served): the Configuration Manager types
// that 009 uses, generated public ("public": true). Declarations only. CM_NOTIFY_EVENT_DATA has its own file.
using global::System;
using global::System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.Devices.DeviceAndDriverInstallation
{
    /// <summary>
    /// Nine Configuration Manager return codes are named here, unlike the generated CONFIGRET,
    /// which names every CR_ code; any other code the DLL returns still arrives as its number and
    /// prints as that number.
    /// </summary>
    public enum CONFIGRET : uint
    {
        CR_SUCCESS = 0x00000000,
        CR_DEFAULT = 0x00000001,
        CR_OUT_OF_MEMORY = 0x00000002,
        CR_INVALID_POINTER = 0x00000003,
        CR_INVALID_FLAG = 0x00000004,
        CR_INVALID_DATA = 0x0000001F,
        CR_BUFFER_SMALL = 0x0000001A,
        CR_NO_SUCH_VALUE = 0x00000025,
        CR_FAILURE = 0x00000013,
    }

    public enum CM_GET_DEVICE_INTERFACE_LIST_FLAGS : uint
    {
        CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0x00000000,
        CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES = 0x00000001,
    }

    /// <summary>
    /// Only three filter flags are declared, unlike the generated enum, which also has the service,
    /// relations, class and other CM_GETIDLIST_ filters.
    /// </summary>
    public enum CM_GET_DEVICE_ID_LIST_FLAGS : uint
    {
        CM_GETIDLIST_FILTER_NONE = 0x00000000,
        CM_GETIDLIST_FILTER_ENUMERATOR = 0x00000001,
        CM_GETIDLIST_FILTER_PRESENT = 0x00000100,
    }

    public enum CM_NOTIFY_FILTER_FLAGS : uint
    {
        CM_NOTIFY_FILTER_FLAG_ALL_INTERFACE_CLASSES = 0x00000001,
        CM_NOTIFY_FILTER_FLAG_ALL_DEVICE_INSTANCES = 0x00000002,
    }

    public enum CM_NOTIFY_FILTER_TYPE
    {
        CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE = 0,
        CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE = 1,
        CM_NOTIFY_FILTER_TYPE_DEVICEINSTANCE = 2,
        CM_NOTIFY_FILTER_TYPE_MAX = 3,
    }

    public enum CM_NOTIFY_ACTION
    {
        CM_NOTIFY_ACTION_DEVICEINTERFACEARRIVAL = 0,
        CM_NOTIFY_ACTION_DEVICEINTERFACEREMOVAL = 1,
        CM_NOTIFY_ACTION_DEVICEQUERYREMOVE = 2,
        CM_NOTIFY_ACTION_DEVICEQUERYREMOVEFAILED = 3,
        CM_NOTIFY_ACTION_DEVICEREMOVEPENDING = 4,
        CM_NOTIFY_ACTION_DEVICEREMOVECOMPLETE = 5,
        CM_NOTIFY_ACTION_DEVICECUSTOMEVENT = 6,
        CM_NOTIFY_ACTION_DEVICEINSTANCEENUMERATED = 7,
        CM_NOTIFY_ACTION_DEVICEINSTANCESTARTED = 8,
        CM_NOTIFY_ACTION_DEVICEINSTANCEREMOVED = 9,
        CM_NOTIFY_ACTION_MAX = 10,
    }

    public partial struct CM_NOTIFY_FILTER
    {
        public uint cbSize;
        public CM_NOTIFY_FILTER_FLAGS Flags;
        public CM_NOTIFY_FILTER_TYPE FilterType;
        public uint Reserved;
        public _u_e__Union u;

        [StructLayout(LayoutKind.Explicit)]
        public partial struct _u_e__Union
        {
            [FieldOffset(0)]
            public _DeviceInterface_e__Struct DeviceInterface;
            [FieldOffset(0)]
            public _DeviceHandle_e__Struct DeviceHandle;
            [FieldOffset(0)]
            public _DeviceInstance_e__Struct DeviceInstance;

            public partial struct _DeviceInterface_e__Struct
            {
                public global::System.Guid ClassGuid;
            }

            public partial struct _DeviceHandle_e__Struct
            {
                public HANDLE hTarget;
            }

            public unsafe partial struct _DeviceInstance_e__Struct
            {
                public fixed char InstanceId[200];
            }
        }
    }

    [global::System.Diagnostics.DebuggerDisplay("{Value}")]
    public readonly partial struct HCMNOTIFICATION : IEquatable<HCMNOTIFICATION>
    {
        public readonly nint Value;
        public HCMNOTIFICATION(nint value) => this.Value = value;
        public static implicit operator nint(HCMNOTIFICATION value) => value.Value;
        public static explicit operator HCMNOTIFICATION(nint value) => new HCMNOTIFICATION(value);
        public bool Equals(HCMNOTIFICATION other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is HCMNOTIFICATION other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public unsafe delegate uint PCM_NOTIFY_CALLBACK(HCMNOTIFICATION hNotify, void* Context, CM_NOTIFY_ACTION Action, CM_NOTIFY_EVENT_DATA* EventData, uint EventDataSize);
}
