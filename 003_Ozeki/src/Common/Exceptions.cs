using System;

namespace Ozeki.Common
{
    /// <summary>
    /// Result codes of the native media calls.
    /// </summary>
    public enum StatusCode
    {
        /// <summary>Success.</summary>
        OK = 0,
        /// <summary>A codec could not be set up.</summary>
        CODEC_INITIALIZE_FAILED = 1,
        /// <summary>A call failed.</summary>
        FAILED = 2,
    }

    /// <summary>
    /// Error numbers of the VoIP and media side.
    /// </summary>
    public enum VoIPError
    {
        /// <summary>A codec could not be set up.</summary>
        INIT_CODEC_ERROR = 10007,
    }

    /// <summary>
    /// Codes of the SDK's errors and log messages.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>The Opus decoder could not be set up.</summary>
        OPUS_DecoderInitializeFailed = 20100,
    }

    /// <summary>
    /// An error of the SDK with its number.
    /// </summary>
    public class VoIPException : Exception
    {
        /// <summary>
        /// Creates the error.
        /// </summary>
        public VoIPException(int errorCode, string message, Exception innerException = null) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Creates the error from a status code.
        /// </summary>
        public VoIPException(StatusCode errorCode, string message, Exception innerException = null) : this((int)errorCode, message, innerException)
        {
        }

        /// <summary>
        /// Creates the error from an error number.
        /// </summary>
        public VoIPException(VoIPError errorCode, string message, Exception innerException = null) : this((int)errorCode, message, innerException)
        {
        }

        /// <summary>
        /// Creates the error from an error code.
        /// </summary>
        public VoIPException(ErrorCode errorCode, string message, Exception innerException = null) : this((int)errorCode, message, innerException)
        {
        }

        /// <summary>The error number.</summary>
        public int ErrorCode { get; private set; }
    }

    /// <summary>
    /// Runs calls into native libraries: the errors such a call raises (a library or entry point
    /// that is missing or of the wrong kind, a native fault) are caught and reported as false.
    /// </summary>
    public static class NativeExceptions
    {
        /// <summary>
        /// Runs the action; false when it failed in native code. Other exceptions pass on.
        /// </summary>
        public static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException
                || ex is BadImageFormatException || ex is System.Runtime.InteropServices.ExternalException
                || ex is System.Runtime.InteropServices.MarshalDirectiveException)
            {
                return false;
            }
        }
    }
}
