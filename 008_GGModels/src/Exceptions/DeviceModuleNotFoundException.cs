using System;

namespace GG.Models.Exceptions
{
    public class DeviceModuleNotFoundException : Exception
    {
        public DeviceModuleNotFoundException() { }
        public DeviceModuleNotFoundException(string message) : base(message) { }
        public DeviceModuleNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
