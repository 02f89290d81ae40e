using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A dial plan's answer that redirects the caller (3xx).
    /// </summary>
    public class RedirectDestination : IDialplanResult
    {
        /// <summary>Creates the redirection.</summary>
        public RedirectDestination(RedirectionInfo redirectionInfo, string reasonPhrase = null)
        {
            RedirectionInfo = redirectionInfo;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>Where to and how.</summary>
        public RedirectionInfo RedirectionInfo { get; private set; }

        /// <summary>The reason phrase of the answer (null: the standard one).</summary>
        public string ReasonPhrase { get; private set; }

        /// <summary>Always <see cref="RoutingResultType.Redirect"/>.</summary>
        public RoutingResultType Type => RoutingResultType.Redirect;
    }

    public partial class RoutingErrorResponse
    {
        /// <summary>The final answer to the caller's INVITE.</summary>
        public InviteResponseArgs ToInviteResponseArgs()
        {
            var args = new InviteResponseArgs(StatusCode);
            if (!string.IsNullOrEmpty(ReasonPhrase))
                args.ReasonPhrase = ReasonPhrase;
            return args;
        }
    }

    public partial class RouteParams
    {
        /// <summary>The parameters of a call a SIP leg started.</summary>
        public static RouteParams FromSIPCall(ISessionCall call)
        {
            return new RouteParams
            {
                CallID = call.CallID,
                SourceExtension = call.Owner,
                SourceInitialDialInfo = call.DialInfo,
                Dialed = new Destination(call.DialInfo),
            };
        }

        /// <summary>The party a blind transfer moves (null for other calls).</summary>
        public ISessionCall Transferee { get; set; }

        /// <summary>True when the call is a blind transfer's.</summary>
        public bool IsTransferredCall => Transferee != null;
    }

    /// <summary>
    /// Decides whether a party may transfer a session.
    /// </summary>
    public interface ITransferFilter
    {
        /// <summary>True when the attended transfer may go on.</summary>
        bool IsAttendedTransferAllowed(CallSession session, SessionAttendedTransferEventArgs e);

        /// <summary>True when the blind transfer may go on.</summary>
        bool IsBlindTransferAllowed(CallSession session, SessionBlindTransferEventArgs e);
    }

    /// <summary>
    /// A call leg the PBX joins into a session: a SIP call of an extension or a call of the PBX itself.
    /// </summary>
    public interface ISessionCall : IBaseCall
    {
        /// <summary>The INVITE side of the leg (answers, re-INVITEs).</summary>
        IInviteManager Invite { get; }

        /// <summary>Ends the leg.</summary>
        IByeManager Bye { get; }

        /// <summary>Sends and receives SIP INFO in the leg.</summary>
        IInfoManager Info { get; }

        /// <summary>The media the leg agreed on (null before the offer/answer).</summary>
        MediaDescription MediaDescription { get; }

        /// <summary>Starts the leg: an outgoing one sends its INVITE, an incoming one takes its INVITE.</summary>
        bool Start();
    }

    /// <summary>
    /// A call of the PBX to one of its own (not SIP) extensions: the extension answers it.
    /// </summary>
    public interface IPBXCall : ISessionCall
    {
        /// <summary>Answers the PBX's INVITE with the status code (180 rings, 200 answers, 4xx-6xx refuse).</summary>
        void Respond(ResponseCodes statusCode);

        /// <summary>Speaks into the call: the audio goes to the other party.</summary>
        void SendMediaData(MediaData mediaData);

        /// <summary>What the other party says.</summary>
        event EventHandler<VoIPEventArgs<MediaData>> MediaDataReceived;
    }

    /// <summary>
    /// An extension reached by SIP: a registered client of the PBX.
    /// </summary>
    public interface IPBXSIPClient : IExtensionBase
    {
        /// <summary>The client's registration (null while not registered).</summary>
        SIPUAInstanceInfo InstanceInfo { get; }

        /// <summary>Told before the session calls the client.</summary>
        void OnCalled(ISessionCall callee, ISessionCall caller);
    }

    /// <summary>
    /// Makes the outgoing legs of the PBX.
    /// </summary>
    public interface IPBXOutgoingCallFactory
    {
        /// <summary>A leg to an extension of the PBX itself (null if it cannot be made).</summary>
        IPBXCall CreateOutgoingServerCall(IExtensionBase extension, DialParameters dialParameters);

        /// <summary>A SIP leg to a registered client (null if it cannot be made).</summary>
        ISessionCall CreateOutgoingSIPCall(IPBXSIPClient client, DialParameters dialParameters);
    }

    /// <summary>
    /// What an extension of the PBX is told of a call to it.
    /// </summary>
    public class IncomingCallParams
    {
        /// <summary>Creates empty parameters.</summary>
        public IncomingCallParams()
        {
            AdditionalParameters = new Dictionary<string, string>();
            SupportedMediaTypes = new List<MediaType>();
        }

        /// <summary>The parameters of a routed call.</summary>
        public static IncomingCallParams FromRouteInfo(RoutingResult result, RouteParams routeParams)
        {
            return new IncomingCallParams
            {
                CallerExtension = routeParams.SourceExtension,
                DialInfo = result.CalleeDialInfo,
                RouteState = routeParams.RouteState,
            };
        }

        /// <summary>The caller's extension.</summary>
        public IExtensionBase CallerExtension { get; set; }

        /// <summary>What was dialed.</summary>
        public DialInfo DialInfo { get; set; }

        /// <summary>Why the call came (a new call or a re-route).</summary>
        public RoutingState RouteState { get; set; }

        /// <summary>Values of the dial plan.</summary>
        public Dictionary<string, string> AdditionalParameters { get; set; }

        /// <summary>The media types the caller offered.</summary>
        public IEnumerable<MediaType> SupportedMediaTypes { get; set; }
    }

    /// <summary>
    /// A PBX session of two legs, as its users see it.
    /// </summary>
    public interface ISession : ISessionMediaConnector
    {
        /// <summary>The session's ID.</summary>
        string SessionID { get; }

        /// <summary>The master session's ID.</summary>
        string MasterSessionID { get; }

        /// <summary>The state of the session.</summary>
        SessionState SessionState { get; }

        /// <summary>The caller's leg.</summary>
        CallInfo CallerInfo { get; }

        /// <summary>The callee's leg.</summary>
        CallInfo CalleeInfo { get; }

        /// <summary>Raised when the state changes.</summary>
        event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        /// <summary>Sends a key from the party to the other one (SIP INFO).</summary>
        bool SendDTMF(int key, CallParty party);

        /// <summary>Holds the call.</summary>
        bool Hold();

        /// <summary>Takes the call off hold.</summary>
        bool Unhold();

        /// <summary>Forwards a ringing call (302).</summary>
        bool Forward(string target);

        /// <summary>Transfers the other party of the transferor to the target.</summary>
        bool BlindTransfer(CallParty transferor, string target);

        /// <summary>Joins the party this session shares with the target session to the target's other party.</summary>
        bool AttendedTransfer(string targetSessionID);

        /// <summary>Hangs up both legs.</summary>
        void CloseWithHangUp();
    }

    /// <summary>
    /// Lets a listener or a source into the media of a session's party.
    /// </summary>
    public interface ISessionMediaConnector
    {
        /// <summary>Receives the audio of the party.</summary>
        bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver);

        /// <summary>Stops receiving the audio of the party.</summary>
        bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver);

        /// <summary>Sends audio to the party.</summary>
        bool ConnectAudioSender(CallParty side, IAudioSender sender);

        /// <summary>Stops sending audio to the party.</summary>
        bool DisconnectAudioSender(CallParty side, IAudioSender sender);

        /// <summary>Receives the video of the party.</summary>
        bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver);

        /// <summary>Stops receiving the video of the party.</summary>
        bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver);
    }

    /// <summary>
    /// A session whose state is set from below.
    /// </summary>
    public interface IStatefulSession
    {
        /// <summary>Sets the state (a status code of 0: none).</summary>
        void SetSessionState(SessionState newState, int statusCode, string reason);
    }

    /// <summary>
    /// What the sub-session tells the session above it.
    /// </summary>
    public interface IUpperSession
    {
        /// <summary>Why the session was created.</summary>
        SessionCreationMode SessionCreationMode { get; }

        /// <summary>A party asked for an attended transfer.</summary>
        void OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty);

        /// <summary>A party asked for a blind transfer.</summary>
        void OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target);

        /// <summary>The callee redirected the call.</summary>
        void OnRedirected(RedirectionInfo redirectionInfo);

        /// <summary>A party sent a re-INVITE.</summary>
        void OnReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished);

        /// <summary>A message went through the session.</summary>
        void OnMessageSent(Message message);
    }

    /// <summary>
    /// The part of a session that does the signalling and the media of the two legs.
    /// </summary>
    public interface ISubSession : ISessionMediaConnector
    {
        /// <summary>Raised when the state changes.</summary>
        event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        /// <summary>The media of the caller's leg.</summary>
        CallMediaInfo CallerMediaInfo { get; }

        /// <summary>The media of the callee's leg.</summary>
        CallMediaInfo CalleeMediaInfo { get; }

        /// <summary>The transfer going on (null: none).</summary>
        Transfer Transfer { get; }

        /// <summary>Where the callee redirected the call.</summary>
        RedirectionInfo RedirectionInfo { get; }

        /// <summary>Starts calling the callee.</summary>
        void Start();

        /// <summary>Ends the sub-session without signalling.</summary>
        void Close();

        /// <summary>Hangs up both legs.</summary>
        void CloseWithHangUp();

        /// <summary>Holds the call.</summary>
        bool Hold();

        /// <summary>Takes the call off hold.</summary>
        bool Unhold();

        /// <summary>Starts a blind transfer for a party.</summary>
        void ThirdPartyBlindTransfer(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target);

        /// <summary>Starts an attended transfer for a party.</summary>
        void ThirdPartyAttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty);

        /// <summary>Redirects the caller.</summary>
        void ThirdPartyRedirection(RedirectionInfo redirectionInfo);

        /// <summary>Accepts the transfer asked for.</summary>
        void AcceptTransfer();

        /// <summary>Refuses the transfer asked for.</summary>
        void RejectTransfer();

        /// <summary>Tells the transferor how the transfer goes.</summary>
        void NotifyTransferState(TransferState transferState);

        /// <summary>Sets the transfer going on.</summary>
        void ForceTransfer(Transfer transfer);

        /// <summary>Hands a party's re-INVITE on to the other leg.</summary>
        void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args);
    }

    /// <summary>
    /// The legs of a session, its ring time and its lock.
    /// </summary>
    public class SessionVariables
    {
        /// <summary>Creates the variables.</summary>
        public SessionVariables(ISessionCall caller, ISessionCall callee, int ringTime)
        {
            Caller = caller;
            Callee = callee;
            RingTime = ringTime;
            Sync = new object();
        }

        /// <summary>The caller's leg.</summary>
        public ISessionCall Caller { get; private set; }

        /// <summary>The callee's leg.</summary>
        public ISessionCall Callee { get; private set; }

        /// <summary>How long the callee may ring, in seconds.</summary>
        public int RingTime { get; private set; }

        /// <summary>The session's lock.</summary>
        public object Sync { get; private set; }
    }

    /// <summary>
    /// What a session uses of the PBX.
    /// </summary>
    public class SessionDependencies
    {
        /// <summary>Creates the dependencies.</summary>
        public SessionDependencies(ISessionContainerPbx sessionContainer)
        {
            SessionContainer = sessionContainer;
        }

        /// <summary>The PBX's sessions.</summary>
        public ISessionContainerPbx SessionContainer { get; private set; }

        /// <summary>The session's work queue.</summary>
        public SessionTaskScheduler Scheduler { get; set; }
    }

    /// <summary>
    /// Creates the sessions of the PBX.
    /// </summary>
    public class SessionFactory
    {
        private readonly ISessionContainerPbx _sessionContainer;

        /// <summary>Creates the factory of the PBX's sessions.</summary>
        public SessionFactory(ISessionContainerPbx sessionContainer)
        {
            _sessionContainer = sessionContainer;
        }

        /// <summary>Creates a session of the two legs (not started).</summary>
        public CallSession CreateSession(ISessionCall caller, ISessionCall callee, SessionMode mode, SessionIds sessionIds, int ringTime)
        {
            return new CallSession(caller, callee, mode, new SessionDependencies(_sessionContainer), ringTime, sessionIds);
        }
    }

    /// <summary>
    /// The sessions of the PBX.
    /// </summary>
    public interface ISessionContainer
    {
        /// <summary>The sessions that are going on.</summary>
        IEnumerable<ISession> ActiveSessions { get; }
    }

    /// <summary>
    /// The sessions of the PBX as the call manager and the sessions look them up.
    /// </summary>
    public interface ISessionContainerPbx : ISessionContainer
    {
        /// <summary>Adds the session; false if it is there.</summary>
        bool TryAddSession(CallSession session);

        /// <summary>Removes the session; false if it was not there.</summary>
        bool TryRemoveSession(CallSession session);

        /// <summary>The session itself if it is there, otherwise null.</summary>
        CallSession Exists(ISession session);

        /// <summary>The session of the ID, or null.</summary>
        CallSession GetInternalSession(string sessionID);

        /// <summary>The session the leg is in, or null.</summary>
        CallSession GetInternalSession(ISessionCall call);

        /// <summary>The sessions a leg of the Call-ID is in.</summary>
        IEnumerable<CallSession> GetInternalSessions(string callID);

        /// <summary>The sessions the leg is in.</summary>
        IEnumerable<CallSession> GetInternalSessions(ISessionCall call);

        /// <summary>The sessions being transferred that hold a leg of either Call-ID.</summary>
        IEnumerable<CallSession> GetTransferringSessions(string callerCallID, string calleeCallID);
    }

    /// <summary>
    /// The sessions of the PBX, by their IDs.
    /// </summary>
    public class SessionContainer : ISessionContainerPbx
    {
        private readonly Dictionary<string, CallSession> _sessions = new Dictionary<string, CallSession>();

        private List<CallSession> Snapshot()
        {
            lock (_sessions)
                return _sessions.Values.ToList();
        }

        /// <inheritdoc />
        public IEnumerable<ISession> ActiveSessions => Snapshot();

        /// <inheritdoc />
        public bool TryAddSession(CallSession session)
        {
            lock (_sessions)
                return _sessions.TryAdd(session.SessionID, session);
        }

        /// <inheritdoc />
        public bool TryRemoveSession(CallSession session)
        {
            lock (_sessions)
                return _sessions.Remove(session.SessionID);
        }

        /// <inheritdoc />
        public CallSession Exists(ISession session)
        {
            return session == null ? null : GetInternalSession(session.SessionID);
        }

        /// <inheritdoc />
        public CallSession GetInternalSession(string sessionID)
        {
            lock (_sessions)
                return sessionID != null && _sessions.TryGetValue(sessionID, out var session) ? session : null;
        }

        /// <inheritdoc />
        public CallSession GetInternalSession(ISessionCall call)
        {
            return GetInternalSessions(call).FirstOrDefault();
        }

        /// <inheritdoc />
        public IEnumerable<CallSession> GetInternalSessions(string callID)
        {
            return Snapshot().Where(s => s.CallerInfo.CallID == callID || s.CalleeInfo.CallID == callID);
        }

        /// <inheritdoc />
        public IEnumerable<CallSession> GetInternalSessions(ISessionCall call)
        {
            return call == null ? Enumerable.Empty<CallSession>() : GetInternalSessions(call.CallID);
        }

        /// <inheritdoc />
        public IEnumerable<CallSession> GetTransferringSessions(string callerCallID, string calleeCallID)
        {
            return Snapshot().Where(s => s.Transfer != null &&
                (s.SessionState == SessionState.Transferring || s.SessionState == SessionState.TransferRequested) &&
                ((callerCallID != null && (s.CallerInfo.CallID == callerCallID || s.CalleeInfo.CallID == callerCallID)) ||
                 (calleeCallID != null && (s.CallerInfo.CallID == calleeCallID || s.CalleeInfo.CallID == calleeCallID))));
        }
    }

    /// <summary>
    /// The legs that take part in the PBX's sessions.
    /// </summary>
    public class SessionCallContainer : ICallContainer
    {
        private readonly List<ISessionCall> _calls = new List<ISessionCall>();

        /// <inheritdoc />
        public event EventHandler<VoIPEventArgs<ISessionCall>> CallAdded;

        /// <inheritdoc />
        public event EventHandler<VoIPEventArgs<ISessionCall>> CallRemoved;

        /// <inheritdoc />
        public IEnumerable<ISessionCall> Calls
        {
            get
            {
                lock (_calls)
                    return _calls.ToList();
            }
        }

        /// <summary>Adds the leg once.</summary>
        public void AddSIPCall(ISessionCall call)
        {
            lock (_calls)
            {
                if (call == null || _calls.Contains(call))
                    return;
                _calls.Add(call);
            }
            CallAdded?.Invoke(this, new VoIPEventArgs<ISessionCall>(call));
        }

        /// <summary>Removes the leg.</summary>
        public void RemoveSIPCall(ISessionCall call)
        {
            lock (_calls)
            {
                if (!_calls.Remove(call))
                    return;
            }
            CallRemoved?.Invoke(this, new VoIPEventArgs<ISessionCall>(call));
        }
    }

    /// <summary>
    /// A session's state change.
    /// </summary>
    public class SessionStateChangeEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public SessionStateChangeEventArgs(SessionState sessionState, int statusCode, string reasonPhrase)
        {
            SessionState = sessionState;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>The new state.</summary>
        public SessionState SessionState { get; private set; }

        /// <summary>The state before.</summary>
        public SessionState PreviousSessionState { get; set; }

        /// <summary>The status code of the change (0: none).</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase of the change.</summary>
        public string ReasonPhrase { get; private set; }
    }

    /// <summary>
    /// The target of a blind transfer: a number, or a SIP address.
    /// </summary>
    public class BlindTransferArgs
    {
        /// <summary>Creates the target of the extension's transfer.</summary>
        public BlindTransferArgs(string extensionID, string target)
        {
            ExtensionID = extensionID;
            Target = target;
        }

        /// <summary>Creates the target of a SIP address.</summary>
        public BlindTransferArgs(string extensionID, SIPAddress targetSIPAddress)
            : this(extensionID, targetSIPAddress?.UserName)
        {
            TargetSIPAddress = targetSIPAddress;
        }

        /// <summary>The transferor's extension.</summary>
        public string ExtensionID { get; private set; }

        /// <summary>The number transferred to.</summary>
        public string Target { get; private set; }

        /// <summary>The SIP address transferred to (null: only a number).</summary>
        public SIPAddress TargetSIPAddress { get; private set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return TargetSIPAddress != null ? TargetSIPAddress.ToString() : Target;
        }
    }

    /// <summary>
    /// A party asked to transfer its partner to the leg of another session.
    /// </summary>
    public class SessionAttendedTransferEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public SessionAttendedTransferEventArgs(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
        {
            Transferor = transferor;
            Transferee = transferee;
            Target = target;
        }

        /// <summary>The party that transfers.</summary>
        public ISessionCall Transferor { get; private set; }

        /// <summary>The party transferred.</summary>
        public ISessionCall Transferee { get; private set; }

        /// <summary>The leg the transferee is joined to.</summary>
        public ISessionCall Target { get; private set; }
    }

    /// <summary>
    /// A party asked to transfer its partner to a number.
    /// </summary>
    public class SessionBlindTransferEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public SessionBlindTransferEventArgs(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            Transferor = transferor;
            Transferee = transferee;
            Target = target;
        }

        /// <summary>The party that transfers.</summary>
        public ISessionCall Transferor { get; private set; }

        /// <summary>The party transferred.</summary>
        public ISessionCall Transferee { get; private set; }

        /// <summary>The target.</summary>
        public BlindTransferArgs Target { get; private set; }

        /// <summary>What the transferee dials: the target, with the transferor as the caller ID (null without a target).</summary>
        public DialInfo GetDialInfo()
        {
            if (Target == null)
                return null;
            var address = Target.TargetSIPAddress ?? new SIPAddress(Target.Target, Transferor.DialInfo?.SIPDialed?.Address);
            return new DialInfo(address, Transferor.Owner.ExtensionID);
        }
    }

    /// <summary>
    /// A transfer going on in a session.
    /// </summary>
    public class Transfer
    {
        /// <summary>Creates the transfer.</summary>
        public Transfer(TransferType transferType, ISessionCall transferor, ISessionCall transferee)
        {
            TransferType = transferType;
            Transferor = transferor;
            Transferee = transferee;
        }

        /// <summary>Blind or attended.</summary>
        public TransferType TransferType { get; private set; }

        /// <summary>The party that transfers.</summary>
        public ISessionCall Transferor { get; private set; }

        /// <summary>The party transferred.</summary>
        public ISessionCall Transferee { get; private set; }
    }

    /// <summary>
    /// An attended transfer: the transferee is joined to the target leg.
    /// </summary>
    public class AttendedTransfer : Transfer
    {
        /// <summary>Creates the transfer.</summary>
        public AttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
            : base(TransferType.AttendedTransfer, transferor, transferee)
        {
            Target = target;
        }

        /// <summary>The leg the transferee is joined to.</summary>
        public ISessionCall Target { get; private set; }
    }

    /// <summary>
    /// An attended transfer that waits until both sessions are in the Transferring state; Ready
    /// tells true then, or false when either session ends first.
    /// </summary>
    public class PendingAttendedTransfer
    {
        private bool _done;

        /// <summary>Creates the pending transfer and starts watching both sessions.</summary>
        public PendingAttendedTransfer(CallSession transferorSession, CallSession transfereeSession, SessionAttendedTransferEventArgs transfer)
        {
            TransferorSession = transferorSession;
            TransfereeSession = transfereeSession;
            Transfer = transfer;
            transferorSession.SessionStateChanged += Session_SessionStateChanged;
            transfereeSession.SessionStateChanged += Session_SessionStateChanged;
        }

        /// <summary>The session whose party asked for the transfer.</summary>
        public CallSession TransferorSession { get; private set; }

        /// <summary>The session of the target.</summary>
        public CallSession TransfereeSession { get; private set; }

        /// <summary>The transfer asked for.</summary>
        public SessionAttendedTransferEventArgs Transfer { get; private set; }

        /// <summary>Raised once: true when both sessions are ready, false when one ended.</summary>
        public event EventHandler<GenericEventArgs<bool>> Ready;

        private void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            bool? ready = null;
            if (TransferorSession.SessionState == SessionState.Transferring && TransfereeSession.SessionState == SessionState.Transferring)
                ready = true;
            else if (TransferorSession.SessionState.IsSessionEnded() || TransfereeSession.SessionState.IsSessionEnded())
                ready = false;

            if (ready == null)
                return;

            lock (this)
            {
                if (_done)
                    return;
                _done = true;
            }
            TransferorSession.SessionStateChanged -= Session_SessionStateChanged;
            TransfereeSession.SessionStateChanged -= Session_SessionStateChanged;
            Ready?.Invoke(this, new GenericEventArgs<bool>(ready.Value));
        }
    }

    /// <summary>
    /// The stand-in callee of a call whose destination was not found or that is refused or
    /// redirected: the session answers the caller through it.
    /// </summary>
    public class NotFoundExtension : IExtensionBase
    {
        /// <summary>Creates the callee of the dialed number.</summary>
        public NotFoundExtension(string dialed)
        {
            ExtensionID = dialed;
        }

        /// <inheritdoc />
        public string ExtensionID { get; private set; }

        /// <inheritdoc />
        public string Type => "NotFound";

        /// <summary>Drops the message: nobody is there.</summary>
        public void OnMessageReceived(Message message)
        {
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return ExtensionID;
        }
    }

    /// <summary>
    /// What an extension status checker found.
    /// </summary>
    public class ExtensionStatusResult
    {
        /// <summary>Creates the result.</summary>
        public ExtensionStatusResult(ExtensionStatus status)
        {
            Status = status;
        }

        /// <summary>The extension's status.</summary>
        public ExtensionStatus Status { get; private set; }
    }

    /// <summary>
    /// A line a session writes to its log.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>Creates the line.</summary>
        public LogEventArgs(LogLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        /// <summary>The level.</summary>
        public LogLevel Level { get; private set; }

        /// <summary>The text.</summary>
        public string Message { get; private set; }
    }
}
