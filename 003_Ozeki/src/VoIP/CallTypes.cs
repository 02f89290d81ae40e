using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>What every call shows: its ID, side, state, and hanging up.</summary>
    public interface IOzBaseCall
    {
        /// <summary>The Call-ID of the call.</summary>
        string CallID { get; }

        /// <summary>True for a call that came in.</summary>
        bool IsIncoming { get; }

        /// <summary>The state of the call.</summary>
        CallState CallState { get; }

        /// <summary>Raised when the state changes.</summary>
        event EventHandler<CallStateChangedArgs> CallStateChanged;

        /// <summary>Ends the call: BYE in a call, CANCEL while an outgoing one rings, a refusal of a ringing incoming one.</summary>
        void HangUp();
    }

    /// <summary>A phone call of a line: starting, answering, holding, transferring and its media.</summary>
    public interface IOzPhoneCall : IOzBaseCall
    {
        /// <summary>Sends the INVITE of an outgoing call.</summary>
        void Start();

        /// <summary>Answers an incoming call (200 with the SDP answer).</summary>
        void Answer();

        /// <summary>Refuses an incoming call (603 Decline).</summary>
        void Reject();

        /// <summary>Puts the call on hold (re-INVITE with a sendonly offer).</summary>
        void Hold();

        /// <summary>Takes the call off hold (re-INVITE with a sendrecv offer).</summary>
        void Unhold();

        /// <summary>Asks the other party to call the target instead (REFER).</summary>
        void BlindTransfer(string target);

        /// <summary>The direction of the call's media on this side.</summary>
        MediaDirection MediaDirection { get; }

        /// <summary>Sends audio into the call (dropped while this side does not send).</summary>
        void SendMediaData(MediaData mediaData);

        /// <summary>Raised for each decoded frame of the other party's audio.</summary>
        event EventHandler<VoIPEventArgs<MediaData>> MediaDataReceived;

        /// <summary>Raised for each key the other party pressed (RFC 2833 event or SIP INFO).</summary>
        event EventHandler<VoIPEventArgs<DtmfNamedEvents>> DtmfReceived;
    }

    /// <summary>The direction of a call's media (the SDP direction attribute, RFC 3264).</summary>
    public enum MediaDirection
    {
        /// <summary>Both ways.</summary>
        SendRecv,
        /// <summary>This side only sends.</summary>
        SendOnly,
        /// <summary>This side only receives.</summary>
        RecvOnly,
        /// <summary>Neither way.</summary>
        Inactive
    }

    /// <summary>A call's new state, with the status code and reason of the answer that brought it.</summary>
    public class CallStateChangedArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public CallStateChangedArgs(CallState state, CallState previousState, int statusCode, string reason)
        {
            State = state;
            PreviousState = previousState;
            StatusCode = statusCode;
            Reason = reason;
        }

        /// <summary>The new state.</summary>
        public CallState State { get; private set; }

        /// <summary>The state before.</summary>
        public CallState PreviousState { get; private set; }

        /// <summary>The SIP status code that led here (0 when none).</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase, or null.</summary>
        public string Reason { get; private set; }
    }

    /// <summary>The classes of call states.</summary>
    public static class CallStateEx
    {
        /// <summary>An ended call (completed, refused, cancelled, busy, forwarded or failed).</summary>
        public static bool IsCallEnded(this CallState state)
        {
            return state == CallState.Completed || state == CallState.Rejected || state == CallState.Cancelled
                || state == CallState.Busy || state == CallState.Error || state == CallState.Forwarded;
        }

        /// <summary>An established call (in call, held either way, or transferring).</summary>
        public static bool IsInCall(this CallState state)
        {
            return state == CallState.InCall || state == CallState.Answered || state == CallState.LocalHeld
                || state == CallState.RemoteHeld || state == CallState.InactiveHeld || state == CallState.Transferring;
        }

        /// <summary>A call being set up (not yet answered or ended).</summary>
        public static bool IsInSetupCall(this CallState state)
        {
            return state == CallState.Created || state == CallState.Setup || state == CallState.Queued || state == CallState.Forwarding || IsRinging(state);
        }

        /// <summary>A ringing call.</summary>
        public static bool IsRinging(this CallState state)
        {
            return state == CallState.Ringing || state == CallState.RingingWithEarlyMedia;
        }
    }

    /// <summary>
    /// The state of one call: an ended call keeps its state, a change is raised once.
    /// </summary>
    public class CallStateManager
    {
        private readonly object _sync = new object();
        private readonly ILog _logger;

        /// <summary>Creates the manager in the Created state.</summary>
        public CallStateManager(ILog logger)
        {
            _logger = logger;
        }

        /// <summary>The state.</summary>
        public CallState State { get; private set; } = CallState.Created;

        /// <summary>The error of a failed call.</summary>
        public CallError CallError { get; private set; }

        /// <summary>Raised on each change.</summary>
        public event EventHandler<CallStateChangedArgs> CallStateChanged;

        /// <summary>
        /// Sets the state; false (nothing raised) when it is the state already or the call has ended,
        /// unless forced.
        /// </summary>
        public bool SetState(CallState state, int statusCode = 0, string reason = null, bool force = false)
        {
            CallState previous;
            lock (_sync)
            {
                previous = State;
                if (!force && (previous == state || previous.IsCallEnded()))
                {
                    return false;
                }
                State = state;
            }
            _logger?.Log(LogLevel.Debug, 0, "Call state " + previous + " -> " + state + (statusCode > 0 ? " (" + statusCode + ")" : string.Empty));
            CallStateChanged?.Invoke(this, new CallStateChangedArgs(state, previous, statusCode, reason));
            return true;
        }

        /// <summary>Ends the call in the Error state with the error.</summary>
        public bool SetCallError(CallError error, int statusCode, string reason, bool force = false)
        {
            CallError = error;
            return SetState(CallState.Error, statusCode, reason, force);
        }

        /// <summary>The state a final failure answer to the INVITE ends the caller's call in.</summary>
        public static CallState StateOfFailure(int statusCode)
        {
            switch (statusCode)
            {
                case 486:
                case 600:
                    return CallState.Busy;
                case 487:
                    return CallState.Cancelled;
                case 403:
                case 603:
                    return CallState.Rejected;
                default:
                    return statusCode >= 300 && statusCode < 400 ? CallState.Forwarded : CallState.Error;
            }
        }

        /// <summary>The state of an established call whose media runs in the direction (as seen by this side).</summary>
        public static CallState StateOfDirection(MediaDirection direction)
        {
            switch (direction)
            {
                case MediaDirection.SendOnly:
                    return CallState.LocalHeld;
                case MediaDirection.RecvOnly:
                    return CallState.RemoteHeld;
                case MediaDirection.Inactive:
                    return CallState.InactiveHeld;
                default:
                    return CallState.InCall;
            }
        }
    }

    /// <summary>What was dialed, and the caller ID shown.</summary>
    public class DialInfo
    {
        /// <summary>Creates the info.</summary>
        public DialInfo(SIPAddress sipDialed, string callerID)
        {
            SIPDialed = sipDialed;
            Dialed = sipDialed?.UserName;
            CallerID = callerID;
        }

        /// <summary>The dialed number or name.</summary>
        public string Dialed { get; private set; }

        /// <summary>The dialed SIP address.</summary>
        public SIPAddress SIPDialed { get; private set; }

        /// <summary>The caller ID.</summary>
        public string CallerID { get; private set; }
    }

    /// <summary>The content of a SIP INFO request.</summary>
    public class InfoData
    {
        /// <summary>Creates the data of the content type "type/subtype".</summary>
        public InfoData(string type, string subtype, string content)
        {
            Type = type;
            Subtype = subtype;
            Content = content;
        }

        /// <summary>The MIME type.</summary>
        public string Type { get; private set; }

        /// <summary>The MIME subtype.</summary>
        public string Subtype { get; private set; }

        /// <summary>The body.</summary>
        public string Content { get; private set; }
    }

    /// <summary>The answer to a SIP INFO request that was sent.</summary>
    public class SIPInfoResponse : EventArgs
    {
        /// <summary>Creates the answer.</summary>
        public SIPInfoResponse(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>The status code (408 when none came).</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase.</summary>
        public string ReasonPhrase { get; private set; }
    }

    /// <summary>The type a call changed to.</summary>
    public class CallTypeEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public CallTypeEventArgs(CallType callType)
        {
            CallType = callType;
        }

        /// <summary>The new type.</summary>
        public CallType CallType { get; private set; }
    }

    /// <summary>A call that came in to a line.</summary>
    public class IncomingCallEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public IncomingCallEventArgs(IPhoneCall call)
        {
            Item = call;
        }

        /// <summary>The call.</summary>
        public IPhoneCall Item { get; private set; }
    }

    /// <summary>An ACK that came in a call.</summary>
    public class AckArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public AckArgs(Request request)
        {
            Request = request;
        }

        /// <summary>The ACK.</summary>
        public Request Request { get; private set; }
    }

    /// <summary>A key press sent in a SIP INFO body.</summary>
    public class DtmfSignal
    {
        /// <summary>Creates the signal.</summary>
        public DtmfSignal(int signal, int duration)
        {
            Signal = signal;
            Duration = duration;
        }

        /// <summary>The key (the RFC 4733 event number).</summary>
        public int Signal { get; private set; }

        /// <summary>The duration in milliseconds.</summary>
        public int Duration { get; private set; }
    }

    /// <summary>The application/dtmf-relay body of a SIP INFO ("Signal=5", "Duration=160").</summary>
    public static class ApplicationDtmfRelayParser
    {
        private const string Keys = "0123456789*#ABCD";

        /// <summary>The body of the signal.</summary>
        public static string Serialize(DtmfSignal signal)
        {
            string key = signal.Signal >= 0 && signal.Signal < Keys.Length ? Keys[signal.Signal].ToString() : signal.Signal.ToString(CultureInfo.InvariantCulture);
            return "Signal=" + key + "\r\nDuration=" + signal.Duration.ToString(CultureInfo.InvariantCulture) + "\r\n";
        }

        /// <summary>The signal of a body, or null when it names no key.</summary>
        public static DtmfSignal Parse(string body)
        {
            int signal = -1;
            int duration = 0;
            foreach (string line in (body ?? string.Empty).Split('\n'))
            {
                string[] parts = line.Split('=', 2);
                if (parts.Length < 2)
                {
                    continue;
                }
                string name = parts[0].Trim();
                string value = parts[1].Trim();
                if (name.Equals("Signal", StringComparison.OrdinalIgnoreCase))
                {
                    int index = Keys.IndexOf(value.ToUpperInvariant(), StringComparison.Ordinal);
                    signal = value.Length == 1 && index >= 0 ? index : int.TryParse(value, out int number) ? number : -1;
                }
                else if (name.Equals("Duration", StringComparison.OrdinalIgnoreCase))
                {
                    int.TryParse(value, out duration);
                }
            }
            return signal < 0 ? null : new DtmfSignal(signal, duration);
        }
    }

    /// <summary>
    /// The SDP offer/answer rules of a call (RFC 3264): the codec an answer takes, the direction
    /// it answers with, and the description this side sends.
    /// </summary>
    public static class CallOfferAnswer
    {
        /// <summary>The payload type of the telephone events this side offers.</summary>
        public const int TelephoneEvent = 101;

        /// <summary>The G.711 codecs this side takes, by static payload type, in order of preference.</summary>
        public static readonly int[] AudioPayloads = { 0, 8 };

        /// <summary>The first offered codec this side takes (of the accepted payload types; null: G.711), or null when none is.</summary>
        public static CodecDescription ChooseCodec(IEnumerable<CodecDescription> offered, IEnumerable<int> accepted = null)
        {
            accepted = accepted ?? AudioPayloads;
            return offered.FirstOrDefault(c => accepted.Contains(c.PayloadType) && (c.PayloadType == 0 && c.EncodingName.Equals("PCMU", StringComparison.OrdinalIgnoreCase)
                || c.PayloadType == 8 && c.EncodingName.Equals("PCMA", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The payload type of the offered telephone events, or -1.</summary>
        public static int TelephoneEventPayload(IEnumerable<CodecDescription> offered)
        {
            CodecDescription events = offered.FirstOrDefault(c => c.EncodingName.Equals("telephone-event", StringComparison.OrdinalIgnoreCase));
            return events == null ? -1 : events.PayloadType;
        }

        /// <summary>The direction of an "a=" attribute list (sendrecv when none is named).</summary>
        public static MediaDirection DirectionOf(IEnumerable<SessionAttribute> attributes)
        {
            foreach (SessionAttribute attribute in attributes)
            {
                switch (attribute.Name)
                {
                    case "sendonly":
                        return MediaDirection.SendOnly;
                    case "recvonly":
                        return MediaDirection.RecvOnly;
                    case "inactive":
                        return MediaDirection.Inactive;
                    case "sendrecv":
                        return MediaDirection.SendRecv;
                }
            }
            return MediaDirection.SendRecv;
        }

        /// <summary>
        /// The direction of the answer to an offer of the direction, when this side wishes the
        /// given one: what the offerer only sends this side only receives, and the other way.
        /// </summary>
        public static MediaDirection AnswerDirection(MediaDirection offered, MediaDirection wish)
        {
            bool send = CanSend(Reverse(offered)) && CanSend(wish);
            bool receive = CanReceive(Reverse(offered)) && CanReceive(wish);
            return send ? (receive ? MediaDirection.SendRecv : MediaDirection.SendOnly) : (receive ? MediaDirection.RecvOnly : MediaDirection.Inactive);
        }

        /// <summary>The direction as the other side sees it.</summary>
        public static MediaDirection Reverse(MediaDirection direction)
        {
            return direction == MediaDirection.SendOnly ? MediaDirection.RecvOnly : direction == MediaDirection.RecvOnly ? MediaDirection.SendOnly : direction;
        }

        /// <summary>The description with its direction attribute replaced by the one given.</summary>
        public static string WithDirection(string description, MediaDirection direction)
        {
            return Regex.Replace(description, "a=(sendrecv|sendonly|recvonly|inactive)\r\n", string.Empty) + "a=" + direction.ToString().ToLowerInvariant() + "\r\n";
        }

        /// <summary>True for sendrecv and sendonly.</summary>
        public static bool CanSend(MediaDirection direction)
        {
            return direction == MediaDirection.SendRecv || direction == MediaDirection.SendOnly;
        }

        /// <summary>True for sendrecv and recvonly.</summary>
        public static bool CanReceive(MediaDirection direction)
        {
            return direction == MediaDirection.SendRecv || direction == MediaDirection.RecvOnly;
        }

        /// <summary>
        /// The session description of this side: one audio media at the address and port with the
        /// codecs (G.711 and telephone events), RTCP multiplexed, and the direction.
        /// </summary>
        public static string CreateDescription(string address, int port, long version, IEnumerable<int> payloads, int telephoneEvent, MediaDirection direction)
        {
            string ip = address.Contains(':') ? "IP6 " : "IP4 ";
            var text = new StringBuilder();
            text.Append("v=0\r\n");
            text.Append("o=- ").Append(port).Append(' ').Append(version).Append(" IN ").Append(ip).Append(address).Append("\r\n");
            text.Append("s=-\r\n");
            text.Append("c=IN ").Append(ip).Append(address).Append("\r\n");
            text.Append("t=0 0\r\n");
            List<int> formats = payloads.ToList();
            if (telephoneEvent >= 0)
            {
                formats.Add(telephoneEvent);
            }
            text.Append("m=audio ").Append(port).Append(" RTP/AVP ").Append(string.Join(" ", formats)).Append("\r\n");
            foreach (int payload in payloads)
            {
                text.Append("a=rtpmap:").Append(payload).Append(payload == 8 ? " PCMA/8000" : " PCMU/8000").Append("\r\n");
            }
            if (telephoneEvent >= 0)
            {
                text.Append("a=rtpmap:").Append(telephoneEvent).Append(" telephone-event/8000\r\n");
                text.Append("a=fmtp:").Append(telephoneEvent).Append(" 0-15\r\n");
            }
            text.Append("a=rtcp-mux\r\n");
            text.Append("a=").Append(direction.ToString().ToLowerInvariant()).Append("\r\n");
            return text.ToString();
        }
    }
}
