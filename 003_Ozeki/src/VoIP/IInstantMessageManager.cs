using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Instant message manager for sending and receiving instant messages  
    /// and the responses for the outgoing messages.
    /// </summary>
    public interface IInstantMessageManager : IInstantMessageReceiver
    {
        /// <summary> Occurs when a response of an outgoing instant message is received. </summary>
        event EventHandler<SIPInstantMessageResult>? ResponseReceived;

        /// <summary> Occurs when a SIP instant message is received. </summary>
        event EventHandler<InstantMessage>? MessageReceived;

        /// <summary> Sends a message. </summary>
        bool SendMessage(InstantMessage message);

        /// <summary> Sends a out-of-dialog instant message. </summary>
        bool SendDirectIPMessage(InstantMessage message, string remoteEndPoint);
    }
}
