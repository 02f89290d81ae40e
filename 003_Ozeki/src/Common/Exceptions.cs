using System;
using System.Runtime.InteropServices;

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
        /// <summary>A general error (a value out of its range).</summary>
        General = 1,
        /// <summary>The SIP provider (domain) of an account is invalid.</summary>
        SipProvider = 2,
        /// <summary>The outbound proxy of an account is invalid.</summary>
        SipOutboundProxy = 3,
        /// <summary>The Opus decoder could not be set up.</summary>
        OPUS_DecoderInitializeFailed = 20100,
        /// <summary>A SIP line was created (log 70037).</summary>
        UasCreated = 70037,
        /// <summary>A SIP line was disposed (log 70038).</summary>
        UacClosed = 70038,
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
    /// Runs code that calls native libraries and turns their failures into a result.
    /// </summary>
    public static class NativeExceptions
    {
        /// <summary>
        /// Runs the action; false when a native call in it failed (a native exception, or a library or
        /// function that can't be loaded). Other exceptions reach the caller.
        /// </summary>
        public static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex) when (ex is ExternalException || ex is DllNotFoundException || ex is EntryPointNotFoundException
                || ex is BadImageFormatException || ex is MarshalDirectiveException)
            {
                return false;
            }
        }
    }
}
