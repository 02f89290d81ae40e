/*
 * Exception type with no behaviour of its own; its constructors only forward an optional message
 * and inner exception to SystemException.
 */
using System;

namespace Ozeki.Network;

internal class NoResponseException : SystemException
{
    public NoResponseException()
    {
    }

    public NoResponseException(Exception innerException) : base(null, innerException)
    {
    }

    public NoResponseException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
