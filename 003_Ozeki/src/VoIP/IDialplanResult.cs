/*
 * Result of a dialplan lookup, exposing only its routing result type.
 */
using System;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    public interface IDialplanResult
    {
        RoutingResultType Type { get; }
    }
}
