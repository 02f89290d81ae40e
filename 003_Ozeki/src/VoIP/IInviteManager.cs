/*
 * Sends initial INVITEs, re-INVITEs, responses and ACKs, and each send method returns a bool.
 * Events cover INVITE and re-INVITE arrival, INVITE responses, ACKs, call start and finish.
 * IncomingInviteArgs may be null.
 */
using Ozeki.Media;
using System;


namespace Ozeki.VoIP
{
    /// <summary>
    /// Processes SIP INVITE requests.
    /// </summary>
    public interface IInviteManager
    {
        event EventHandler BeginCallIndication;              
        event EventHandler<InviteArgs>? InitialInviteReceived;        
        event EventHandler<InviteResponseArgs> InviteResponseReceived;
        event EventHandler<InviteArgs> ReInviteReceived;
        event EventHandler<AckArgs> AckReceived;
        event EventHandler? InviteFinished;

        InviteArgs? IncomingInviteArgs { get;  }

        void BeginIncomingCall(UserSIPInfo info);
        bool SendInitialInvite(InviteArgs args);
        bool SendReInvite(InviteArgs args);
        bool SendResponse(InviteResponseArgs args);
        bool SendACK(AckArgs args);
    }
}
