/*
 * Exception type without logic of its own; each constructor hands its optional message and inner
 * exception straight to SystemException.
 */
using System;

namespace Ozeki.Network;

internal class OzInvalidDNSResponseException : SystemException
{
    public OzInvalidDNSResponseException()
    {
    }

    public OzInvalidDNSResponseException(Exception innerException)
        : base(null, innerException)
    {
    }

    public OzInvalidDNSResponseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
