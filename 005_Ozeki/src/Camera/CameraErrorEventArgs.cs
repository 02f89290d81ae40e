/*
 * Event data pairing a camera error code with optional detail text.
 */
using System;

namespace Ozeki.Camera
{
    public class CameraErrorEventArgs : EventArgs
    {
        internal CameraErrorEventArgs(IPCameraError error, string details = null)
        {
            this.Error = error;
            // Stays null when the caller passes no details.
            this.Details = details;
        }

        public IPCameraError Error { get; private set; }

        public string Details { get; private set; }
    }
}
