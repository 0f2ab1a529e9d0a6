/*
 * Exception subclass whose three constructors forward an optional message and optional inner
 * exception unchanged to the matching base Exception constructors.
 */
using System;

namespace GalveTix.DrabeTo
{
    public class SwitchParsingException : Exception
    {
        public SwitchParsingException()
        {
        }

        public SwitchParsingException(string message) : base(message)
        {
        }

        public SwitchParsingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
