using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Defines a class that encapsulates the logging event arguments.
    /// </summary>
    public class CameraLogArgs : EventArgs
    {
        /// <summary>
        /// Returns a message containg the log information.
        /// </summary>
        public OzLogMessage Message
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialises a new instance of the CameraLogArgs class.
        /// </summary>
        /// <param name="message">log message with content</param>
        public CameraLogArgs(OzLogMessage message)
        {
            // The message is stored as given; a null message is not rejected.
            Message = message;
        }
    }
}
