/*
 * Exception for a device module that cannot be found, carrying only a message.
 */
using System;

namespace GG.Models.Exceptions
{
    public class DeviceModuleNotFoundException : Exception
    {
        public DeviceModuleNotFoundException(string message) : base(message) { }
    }
}
