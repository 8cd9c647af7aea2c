// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the error the start throws when the content data file
// cannot be read.
using System;

namespace Umbraco.Core.Exceptions
{
    public class BootFailedException : Exception
    {
        public BootFailedException(string message) : base(message) { }

        public BootFailedException(string message, Exception inner) : base(message, inner) { }
    }
}
