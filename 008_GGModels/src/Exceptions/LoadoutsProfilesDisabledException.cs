/*
 * Exception for loadout profiles being disabled. Its parameterless constructor fills in a default
 * message, while the others pass theirs straight to Exception.
 */
using System;

namespace GG.Models.Exceptions
{
    public class LoadoutsProfilesDisabledException : Exception
    {
        public LoadoutsProfilesDisabledException() : base("Profiles are currently disabled") { }
        public LoadoutsProfilesDisabledException(string message) : base(message) { }
        public LoadoutsProfilesDisabledException(string message, Exception innerException) : base(message, innerException) { }
    }
}
