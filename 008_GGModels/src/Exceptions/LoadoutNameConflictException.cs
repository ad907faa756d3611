/*
 * Exception for a loadout name conflict, with the usual empty, message, and
 * message-plus-inner-exception constructors passed on to Exception.
 */
using System;

namespace GG.Models.Exceptions
{
    public class LoadoutNameConflictException : Exception
    {
        public LoadoutNameConflictException() { }
        public LoadoutNameConflictException(string message) : base(message) { }
        public LoadoutNameConflictException(string message, Exception innerException) : base(message, innerException) { }
    }
}
