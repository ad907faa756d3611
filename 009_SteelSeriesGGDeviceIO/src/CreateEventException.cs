using System;

namespace SteelSeries.GG.DeviceIO
{
    /// <summary>
    /// Thrown when the event that signals an overlapped operation cannot be created.
    /// </summary>
    internal sealed class CreateEventException : Exception
    {
        public int Win32ErrorCode { get; }

        public CreateEventException(string message, int win32ErrorCode) : base(message)
        {
            Win32ErrorCode = win32ErrorCode;
        }
    }
}
