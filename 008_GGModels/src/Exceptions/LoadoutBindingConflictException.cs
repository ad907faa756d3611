/*
 * Exception for a loadout binding conflict, with the usual empty, message, and
 * message-plus-inner-exception constructors passed on to Exception.
 */
using System;

namespace GG.Models.Exceptions
{
    public class LoadoutBindingConflictException : Exception
    {
        public LoadoutBindingConflictException() { }
        public LoadoutBindingConflictException(string message) : base(message) { }
        public LoadoutBindingConflictException(string message, Exception innerException) : base(message, innerException) { }
    }
}
