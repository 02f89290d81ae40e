using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// What a SIP call leg knows of itself: its Call-ID and direction, the user agent it belongs
    /// to, the transport, the NAT settings of its signalling and media, its dialog and its media.
    /// </summary>
    public class SIPCallBasicInfo
    {
        /// <summary>Creates the info of the call of the user agent.</summary>
        public SIPCallBasicInfo(string callID, bool isIncoming, ISIPUAC owner, TransportInfo transportInfo)
        {
            CallID = callID;
            IsIncoming = isIncoming;
            Owner = owner;
            TransportInfo = transportInfo;
        }

        /// <summary>The Call-ID.</summary>
        public string CallID { get; private set; }

        /// <summary>True for a call that came in.</summary>
        public bool IsIncoming { get; private set; }

        /// <summary>The user agent of the call.</summary>
        public ISIPUAC Owner { get; private set; }

        /// <summary>The transport the call's requests go on.</summary>
        public TransportInfo TransportInfo { get; private set; }

        /// <summary>The NAT settings of the signalling.</summary>
        public INatConfiguration SIPNatConfig { get; set; }

        /// <summary>The NAT settings of the media.</summary>
        public INatConfiguration SDPNatConfig { get; set; }

        /// <summary>The dialog of the call, once it has one.</summary>
        public ISIPDialog Dialog { get; set; }

        /// <summary>The media of the call's party (its audio channel).</summary>
        public IRelayLeg Media { get; set; }
    }

    /// <summary>
    /// The headers of an INVITE the call layer reads: what was dialed and the media offered.
    /// </summary>
    public class InviteHeaders
    {
        /// <summary>Creates the headers.</summary>
        public InviteHeaders(DialInfo dialInfo, MediaDescription mediaDescription)
        {
            DialInfo = dialInfo;
            MediaDescription = mediaDescription;
        }

        /// <summary>What was dialed, with the caller ID.</summary>
        public DialInfo DialInfo { get; private set; }

        /// <summary>The media offered (null: none).</summary>
        public MediaDescription MediaDescription { get; private set; }

        /// <summary>The headers of the INVITE request.</summary>
        public static InviteHeaders FromRequest(Request invite)
        {
            var sdp = invite.SDP ?? (string.IsNullOrWhiteSpace(invite.Body) ? null : SDPMessage.Parse(invite.Body));
            return new InviteHeaders(new DialInfo(invite.To.ToSIPAddress(), invite.From.ToSIPAddress().UserName), sdp == null ? null : new MediaDescription(sdp));
        }
    }

    /// <summary>
    /// Raises a call's events one after the other in the order they were queued: an event queued
    /// while another is being raised waits for it.
    /// </summary>
    public class CallEventQueue
    {
        private readonly Queue<Action> _events = new Queue<Action>();
        private bool _running;

        /// <summary>Creates the queue of the call the name tells.</summary>
        public CallEventQueue(string name)
        {
            Name = name;
        }

        /// <summary>The name of the call.</summary>
        public string Name { get; private set; }

        /// <summary>Queues the event and raises the queued ones unless that is going on already.</summary>
        public void Enqueue(Action raise)
        {
            lock (_events)
            {
                _events.Enqueue(raise);
                if (_running)
                    return;
                _running = true;
            }
            while (true)
            {
                Action next;
                lock (_events)
                {
                    if (_events.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    next = _events.Dequeue();
                }
                next();
            }
        }

        /// <summary>Drops the events not raised yet.</summary>
        public void Clear()
        {
            lock (_events)
                _events.Clear();
        }
    }

    /// <summary>
    /// The SIP requests a call has sent or received and not finished, by their task IDs.
    /// </summary>
    public class SIPCallRequestTaskContainer
    {
        private readonly Dictionary<CallRequestTaskID, Request> _requests = new Dictionary<CallRequestTaskID, Request>();

        /// <summary>Keeps the request.</summary>
        public void Add(Request request, bool sent)
        {
            lock (_requests)
                _requests[IDOf(request, sent)] = request;
        }

        /// <summary>Puts the authenticated request in the place of the original one.</summary>
        public void Replace(Request original, Request authed)
        {
            lock (_requests)
            {
                foreach (var id in _requests.Where(p => p.Value == original).Select(p => p.Key).ToList())
                {
                    _requests.Remove(id);
                    _requests[IDOf(authed, id.SendRequest)] = authed;
                }
            }
        }

        /// <summary>Forgets the request of the ID.</summary>
        public void RemoveRequest(CallRequestTaskID id)
        {
            lock (_requests)
                _requests.Remove(id);
        }

        /// <summary>Forgets every request.</summary>
        public void Clear()
        {
            lock (_requests)
                _requests.Clear();
        }

        private static CallRequestTaskID IDOf(Request request, bool sent)
        {
            return new CallRequestTaskID(request.CSeq.Method.Token.ToUpper(), request.CSeq.Value, request.CallID.Value, sent);
        }
    }

    /// <summary>
    /// The NAT settings of a call's media.
    /// </summary>
    public static class LocalChannelHelper
    {
        /// <summary>
        /// No traversal when the media comes from the signalling's remote address or from the local
        /// subnet; otherwise the signalling's settings.
        /// </summary>
        public static INatConfiguration DetectNatConfiguration(string localIP, string remoteIP, string channelRemoteAddress, INatConfiguration sipNatConfig)
        {
            if (sipNatConfig == null || string.IsNullOrEmpty(channelRemoteAddress))
                return sipNatConfig;
            if (System.Net.IPAddress.TryParse(localIP, out var local) && System.Net.IPAddress.TryParse(channelRemoteAddress, out var media)
                && media.AddressFamily == local.AddressFamily && local.IsInSameSubnet(media))
                return new NatConfiguration(NatTraversalMethod.None);
            return sipNatConfig;
        }
    }

    /// <summary>A transfer's state changed.</summary>
    public class TransferStateChangedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public TransferStateChangedEventArgs(TransferState state)
        {
            State = state;
        }

        /// <summary>The new state.</summary>
        public TransferState State { get; private set; }
    }

    /// <summary>An outgoing request was sent again with the credentials a challenge asked for.</summary>
    public class AuthRequestEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public AuthRequestEventArgs(Request originalRequest, Request authedRequest)
        {
            OriginalRequest = originalRequest;
            AuthedRequest = authedRequest;
        }

        /// <summary>The request challenged.</summary>
        public Request OriginalRequest { get; private set; }

        /// <summary>The request sent with the credentials.</summary>
        public Request AuthedRequest { get; private set; }
    }

    /// <summary>A CANCEL of a call's INVITE.</summary>
    public class CancelRequestArgs : EventArgs
    {
    }

    /// <summary>The credentials of a request, which an <see cref="IAuthenticator"/> checks.</summary>
    public class RequestAuthenticationInfo
    {
    }

    /// <summary>A call's negotiated media description changed.</summary>
    public class MediaDescriptionChangeEventArgs : EventArgs
    {
    }

    /// <summary>Receives the state of a SIP call's INVITE exchange from its user agent.</summary>
    public interface ISIPInviteReceiver
    {
        /// <summary>The user agent's call changed its state.</summary>
        void OnCallStateChanged(CallStateChangedArgs e);
    }

    /// <summary>Receives the BYE of a call.</summary>
    public interface IByeReceiver
    {
        /// <summary>The other party ended the call.</summary>
        void OnByeReceived(ByeRequestArgs args);
    }

    /// <summary>Receives the CANCEL of a call.</summary>
    public interface ICancelReceiver
    {
        /// <summary>The caller cancelled its INVITE.</summary>
        void OnCancelReceived(CancelRequestArgs args);
    }

    /// <summary>Receives the transfer states of a call.</summary>
    public interface ISIPReferReceiver
    {
        /// <summary>The state of the call's transfer changed.</summary>
        void OnTransferStateChanged(TransferStateChangedEventArgs e);
    }

    /// <summary>Receives the INFO requests and the INFO responses of a call.</summary>
    public interface IInfoReceiver
    {
        /// <summary>An INFO came in the call.</summary>
        void OnInfoReceived(InfoRequestArgs args);

        /// <summary>The answer to the call's INFO came.</summary>
        void OnInfoResponseReceived(SIPInfoResponse response);
    }
}
