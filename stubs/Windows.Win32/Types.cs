// Stands in for the Microsoft.Windows.CsWin32 generator's output (not served): the security, file system,
// threading, HID and device property types that 009 uses, generated public ("public": true). Declarations only.
using global::System;
using global::System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.Security
{
    public unsafe partial struct SECURITY_ATTRIBUTES
    {
        public uint nLength;
        public void* lpSecurityDescriptor;
        public BOOL bInheritHandle;
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    [Flags]
    public enum FILE_SHARE_MODE : uint
    {
        FILE_SHARE_NONE = 0x00000000,
        FILE_SHARE_DELETE = 0x00000004,
        FILE_SHARE_READ = 0x00000001,
        FILE_SHARE_WRITE = 0x00000002,
    }

    public enum FILE_CREATION_DISPOSITION : uint
    {
        CREATE_NEW = 1U,
        CREATE_ALWAYS = 2U,
        OPEN_EXISTING = 3U,
        OPEN_ALWAYS = 4U,
        TRUNCATE_EXISTING = 5U,
    }

    /// <summary>
    /// Holds only the normal attribute and the overlapped flag, unlike the generated enum, which
    /// also lists the other FILE_ATTRIBUTE_ and FILE_FLAG_ values; any other value needs a cast
    /// here.
    /// </summary>
    [Flags]
    public enum FILE_FLAGS_AND_ATTRIBUTES : uint
    {
        FILE_ATTRIBUTE_NORMAL = 0x00000080,
        FILE_FLAG_OVERLAPPED = 0x40000000,
    }
}

namespace Windows.Win32.System.Threading
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public unsafe delegate void PTIMERAPCROUTINE(void* lpArgToCompletionRoutine, uint dwTimerLowValue, uint dwTimerHighValue);
}

namespace Windows.Win32.Devices.HumanInterfaceDevice
{
    public partial struct HIDD_ATTRIBUTES
    {
        public uint Size;
        public ushort VendorID;
        public ushort ProductID;
        public ushort VersionNumber;
    }

    public unsafe partial struct HIDP_CAPS
    {
        public ushort Usage;
        public ushort UsagePage;
        public ushort InputReportByteLength;
        public ushort OutputReportByteLength;
        public ushort FeatureReportByteLength;
        public fixed ushort Reserved[17];
        public ushort NumberLinkCollectionNodes;
        public ushort NumberInputButtonCaps;
        public ushort NumberInputValueCaps;
        public ushort NumberInputDataIndices;
        public ushort NumberOutputButtonCaps;
        public ushort NumberOutputValueCaps;
        public ushort NumberOutputDataIndices;
        public ushort NumberFeatureButtonCaps;
        public ushort NumberFeatureValueCaps;
        public ushort NumberFeatureDataIndices;
    }

    public readonly partial struct PHIDP_PREPARSED_DATA : IEquatable<PHIDP_PREPARSED_DATA>
    {
        public readonly nint Value;
        public PHIDP_PREPARSED_DATA(nint value) => this.Value = value;
        public static implicit operator nint(PHIDP_PREPARSED_DATA value) => value.Value;
        public static explicit operator PHIDP_PREPARSED_DATA(nint value) => new PHIDP_PREPARSED_DATA(value);
        public bool Equals(PHIDP_PREPARSED_DATA other) => this.Value == other.Value;
        public override bool Equals(object? obj) => obj is PHIDP_PREPARSED_DATA other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }
}

namespace Windows.Win32.Devices.Properties
{
    /// <summary>
    /// Lists only five base types, unlike the generated enum, which also has the other base types
    /// and the array and list modifiers.
    /// </summary>
    public enum DEVPROPTYPE : uint
    {
        DEVPROP_TYPE_EMPTY = 0x00000000,
        DEVPROP_TYPE_NULL = 0x00000001,
        DEVPROP_TYPE_UINT32 = 0x00000007,
        DEVPROP_TYPE_GUID = 0x0000000D,
        DEVPROP_TYPE_STRING = 0x00000012,
    }

    public partial struct DEVPROPKEY
    {
        public global::System.Guid fmtid;
        public uint pid;
    }
}
