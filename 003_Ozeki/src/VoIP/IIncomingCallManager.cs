/*
 * Publishes one event, IncomingCall, which carries IncomingCallEventArgs.
 */
using System;


namespace Ozeki.VoIP
{
    public interface IIncomingCallManager
    {        
        event EventHandler<IncomingCallEventArgs> IncomingCall;        
    }
}
