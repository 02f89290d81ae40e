using System;


namespace Ozeki.VoIP
{
    /// <summary>
    /// Manager for sending and receiving instant message inside a SIP dialog.    
    /// </summary>  
    public interface IInDialogInstantMessageManager
    {
        /// <summary>
        /// Notifies the list of the listeners about the received SIP response for sent message.
        /// </summary>
        event EventHandler<SIPInstantMessageResult>? ResponseReceived;
        /// <summary>
        /// Notifies the list of the listeners about the received SIP instant message.
        /// </summary>
        event EventHandler<InstantMessage>? MessageReceived;

        /// <summary> Sends a message. </summary>
        bool SendMessage(InstantMessage message);
    }
}
