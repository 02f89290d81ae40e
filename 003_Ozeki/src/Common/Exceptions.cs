using System;

namespace Ozeki.Common
{
    /// <summary>
    /// An error of the VoIP SDK with its code.
    /// </summary>
    public class VoIPException : Exception
    {
        /// <summary>The error code.</summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        public VoIPException(int errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        public VoIPException(int errorCode, string message)
            : this(errorCode, message, null)
        {
        }
    }
}
