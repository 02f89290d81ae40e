/*
 * Event data that hands a single RTSP URI string to handlers, read-only after construction.
 */
using System;

namespace Ozeki.Camera
{
    public class CameraRtspUriEventArgs : EventArgs
    {
        public string RtspURI { get; private set; }

        public CameraRtspUriEventArgs(string rtspUri)
        {
            this.RtspURI = rtspUri;
        }
    }
}
