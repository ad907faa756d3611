/*
 * Exception with the three usual constructors: no arguments, a message, or a message plus the
 * inner exception that caused the failure.
 */
using System;

namespace SteelSeries.GG.DeviceIO.Models
{
    public class InitializationFailedException : Exception
    {
        public InitializationFailedException()
        {
        }

        public InitializationFailedException(string message)
            : base(message)
        {
        }

        public InitializationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
