// Stands in for the Microsoft.Windows.CsWin32 generator's output (not served): a copy of the CM_NOTIFY_EVENT_DATA it
// generates, moved here from 009 with the other generated declarations, public ("public": true).
namespace Windows.Win32.Devices.DeviceAndDriverInstallation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
public struct CM_NOTIFY_EVENT_DATA
{
    /// <summary>
    /// Tells which union member in u is valid; read it before reinterpreting u.
    /// </summary>
    public CM_NOTIFY_FILTER_TYPE FilterType;

    public uint Reserved;

    public _u_e__Union u;

    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    public struct _u_e__Union
    {
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public _DeviceInterface_e__Struct DeviceInterface;

        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public _DeviceHandle_e__Struct DeviceHandle;

        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public _DeviceInstance_e__Struct DeviceInstance;

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
        public struct _DeviceInterface_e__Struct
        {
            public global::System.Guid ClassGuid;

            public VariableLengthInlineArray<char, ushort> SymbolicLink;

            /// <summary>
            /// Bytes needed for an event whose symbolic link holds count chars, counting the one
            /// char already inside the struct; a count of 0 or 1 gives the bare struct size, a
            /// negative count throws.
            /// </summary>
            public static unsafe int SizeOf(int count)
            {
                int size = sizeof(_DeviceInterface_e__Struct);
                if (count > 1)
                {
                    // The first char is already in sizeof, so only count - 1 more are added;
                    // checked makes overflow throw instead of wrapping.
                    size += checked((count - 1) * sizeof(ushort));
                }
                else if (count < 0)
                {
                    throw new global::System.ArgumentOutOfRangeException();
                }

                return size;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
        public struct _DeviceHandle_e__Struct
        {
            public global::System.Guid EventGuid;

            public int NameOffset;

            public uint DataSize;

            public VariableLengthInlineArray<byte> Data;

            public static unsafe int SizeOf(int count)
            {
                int size = sizeof(_DeviceHandle_e__Struct);
                if (count > 1)
                {
                    // The first data byte is already in sizeof, so count - 1 more bytes are added.
                    size += checked(count - sizeof(byte));
                }
                else if (count < 0)
                {
                    throw new global::System.ArgumentOutOfRangeException();
                }

                return size;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
        public struct _DeviceInstance_e__Struct
        {
            public VariableLengthInlineArray<char, ushort> InstanceId;

            public static unsafe int SizeOf(int count)
            {
                int size = sizeof(_DeviceInstance_e__Struct);
                if (count > 1)
                {
                    // Same rule as the symbolic link: one char already inline, count - 1 added.
                    size += checked((count - 1) * sizeof(ushort));
                }
                else if (count < 0)
                {
                    throw new global::System.ArgumentOutOfRangeException();
                }

                return size;
            }
        }
    }
}
