using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// An exception that carries the object it is about (its tag).
    /// </summary>
    internal class Exception<T> : Exception
    {
        internal Exception(T tag, string message, Exception innerException) : base(message, innerException)
        {
            Tag = tag;
        }

        /// <summary>The object the exception is about.</summary>
        public T Tag { get; private set; }

        /// <summary>The message of an exception about an object of the type, when none is given.</summary>
        public static string DefaultExceptionTypeMessage<TTag>()
        {
            return "An exception about a " + typeof(TTag).Name + " occurred.";
        }
    }
}
