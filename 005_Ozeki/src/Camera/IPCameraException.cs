/*
 * Assembly-internal exception type for camera errors, with the three standard Exception
 * constructor forms.
 */
using System;

namespace Ozeki.Camera
{
    internal class IPCameraException : Exception
    {
        internal IPCameraException() : base() { }

        internal IPCameraException(string message) : base(message) { }

        internal IPCameraException(string message, Exception innerException) : base(message, innerException) { }
    }
}
