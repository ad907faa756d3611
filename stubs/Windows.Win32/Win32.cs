// Stands in for the Microsoft.Windows.CsWin32 generator's output (not served): the helper types in the root
// Windows.Win32 namespace that 009 uses, generated public ("public": true). Declarations only.
using global::System;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;
using Windows.Win32.Devices.DeviceAndDriverInstallation;

namespace Windows.Win32
{
    public struct VariableLengthInlineArray<T, TBlittable>
        where T : unmanaged
        where TBlittable : unmanaged
    {
        private TBlittable _e0;

        [UnscopedRef]
        public ref T e0 => ref Unsafe.As<TBlittable, T>(ref this._e0);

        public ref T this[int index]
        {
            [UnscopedRef]
            get => ref Unsafe.Add(ref this.e0, index);
        }

        [UnscopedRef]
        public Span<T> AsSpan(int length) => MemoryMarshal.CreateSpan(ref this.e0, length);
    }

    public struct VariableLengthInlineArray<T>
        where T : unmanaged
    {
        public T e0;

        public ref T this[int index]
        {
            [UnscopedRef]
            get => ref Unsafe.Add(ref this.e0, index);
        }

        [UnscopedRef]
        public Span<T> AsSpan(int length) => MemoryMarshal.CreateSpan(ref this.e0, length);
    }

    /// <summary>
    /// Represents a Win32 handle that can be closed with <see cref="PInvoke.CM_Unregister_Notification(HCMNOTIFICATION)"/>.
    /// </summary>
    public class CM_Unregister_NotificationSafeHandle : SafeHandle
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);

        public CM_Unregister_NotificationSafeHandle() : base(INVALID_HANDLE_VALUE, true)
        {
        }

        public CM_Unregister_NotificationSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle)
        {
            this.SetHandle(preexistingHandle);
        }

        public override bool IsInvalid => this.handle.ToInt64() == -1L || this.handle.ToInt64() == 0L;

        protected override bool ReleaseHandle() => PInvoke.CM_Unregister_Notification((HCMNOTIFICATION)this.handle) == CONFIGRET.CR_SUCCESS;
    }
}
