/*
 * Exception for failed validation, carrying only a message and no further data.
 */
using System;

namespace GG.Models.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
