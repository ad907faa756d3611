namespace Windows.Win32.Foundation
{
    /// <summary>
    /// Win32 error codes compared against the last error of a device call.
    /// </summary>
    internal static class Common
    {
        internal const int ERROR_IO_PENDING = 997;
        internal const int ERROR_DEVICE_NOT_CONNECTED = 1167;
    }
}
