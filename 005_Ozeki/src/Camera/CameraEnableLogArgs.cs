using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Defines an event arguments class that contains a Boolean expression
    /// that indicates whether the logging is enabled or not.
    /// </summary>
    public class CameraEnableLogArgs : EventArgs
    {
        /// <summary>
        /// Returns a Boolean expression that indicates whether the logging
        /// is enabled or not.
        /// </summary>
        public bool Enable
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialises a new instance of the CameraEnableLogArgs class.
        /// </summary>
        /// <param name="enable">Indicates whether the logging is enabled.</param>
        public CameraEnableLogArgs(bool enable)
        {
            // The value is set only here; the private setter keeps it fixed after construction.
            Enable = enable;
        }
    }
}
