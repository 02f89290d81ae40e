/*
 * Helpers for throwing the generic tagged exception type and for detecting whether an exception is
 * currently in flight.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Camera
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// True when the runtime exposes exception pointers or a nonzero exception code for the
        /// current thread.
        /// </summary>
        public static bool InException => Marshal.GetExceptionPointers() != IntPtr.Zero || Marshal.GetExceptionCode() != 0;

        public static void Raise<T>(this Exception<T> exception)
        {
            throw exception;
        }

        public static void CreateAndRaiseException<T>(T tag, string message, Exception innerException = null)
        {
            // A null message is replaced by the default message for tag type T.
            new Exception<T>(tag, message ?? Exception<T>.DefaultExceptionTypeMessage<T>(), innerException).Raise();
        }
    }
}
