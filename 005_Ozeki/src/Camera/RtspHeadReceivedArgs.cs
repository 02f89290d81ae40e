/*
 * Event data carrying a single message string, set in the constructor and read-only afterwards.
 */
using System;

namespace Ozeki.Camera
{
    public class RtspHeadReceivedArgs : EventArgs
    {
        public string Message { get; private set; }

        public RtspHeadReceivedArgs(string message)
        {
            Message = message;
        }
    }
}
