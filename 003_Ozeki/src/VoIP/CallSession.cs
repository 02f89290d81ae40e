/*
 * Tracks one call between a caller leg and a callee leg, and hands signalling and media to a
 * SwitchSession sub-session while keeping the session-level state, timings and IDs here. State
 * changes raised by the sub-session go through Session_SessionStateChanged into SetSessionState.
 * That method records the media info, banks ring and talk time, keeps the previous state and
 * raises SessionStateChanged; on an ended state it also closes the sub-session and raises Closed.
 * Hold, transfer, forward and DTMF first check the current state under the lock object held by the
 * shared session variables, then call the sub-session; media connect calls go straight through
 * without that lock. After construction, Start sets the timing baseline and starts the
 * sub-session, while StartWithRedirection and StartWithError answer the caller leg at once with a
 * final response.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents an established call session. The object uses underlying media sessions to optimize the media flow.
    /// </summary>
    /// <example>This example shows how to place a call and take the actions if the call is answered.
    /// <code language="c#" source="..\..\..\Ozeki\SDK\Examples\Call\DialExample2.cs"/>
    /// </example>
    public class CallSession : ISession, ISessionMediaConnector, IUpperSession, IStatefulSession
    {
        /// <summary>
        /// Prefix for the per-session logger name; joined with SessionID it gives names such as
        /// PBX.Session.&lt;id&gt;.
        /// </summary>
        public const string LoggerPrefix = "PBX.Session";

        /// <summary>
        /// State held before the latest change; listeners receive it as PreviousSessionState.
        /// </summary>
        private SessionState _prevSessionState;

        /// <summary>
        /// Shared dependencies passed to the sub-session; the constructor replaces their Scheduler
        /// with one bound to this session's ID.
        /// </summary>
        private SessionDependencies _dependencies;
        /// <summary>
        /// Used by both AttendedTransfer overloads to look up the other session by its ID.
        /// </summary>
        private ISessionContainerPbx _sessionContainer;

        /// <summary>
        /// Holds the actual session state. Represents the state of the call, such as Setup, InCall, on Hold etc.
        /// </summary>
        private ISubSession _session;

        /// <summary>
        /// Holds both call legs, the ring time and the Sync object that every locked member of this
        /// class locks on.
        /// </summary>
        private SessionVariables _sessionVariables;

        /// <summary>
        /// Time of the last state change, or of Start; live ring and talk times are measured from
        /// it.
        /// </summary>
        private DateTime _lastStateTime;

        /// <summary>
        /// Ring time stored when the call moves from a ringing state to InCall.
        /// </summary>
        private TimeSpan _ringDurationSum;
        /// <summary>
        /// Talk time banked each time the state leaves InCall.
        /// </summary>
        private TimeSpan _talkDurationSum;

        /// <summary>
        /// Supplies a reason phrase when a non-zero status code arrives without one.
        /// </summary>
        private SIPReasonPhrases reasonPhrases;
        private ILog _logger;

        internal event EventHandler<LogEventArgs> LogWrite;

        /// <summary>
        /// Identify whether the CallSession object was created after a transfer. If true, the  <see cref="SessionCreationMode"/> property is also available.
        /// </summary>
        public bool IsTransferredSession => SessionCreationMode != SessionCreationMode.Normal;

        /// <summary>
        /// Indicates the circumstances of the creation of this <see cref="CallSession"/>.
        /// </summary>
        public SessionCreationMode SessionCreationMode { get; private set; }

        /// <summary>
        /// Gets the <see cref="ISessionCall"/> object representing the caller side.
        /// </summary>
        public ISessionCall Caller => _sessionVariables.Caller;

        /// <summary>
        /// Gets the <see cref="ISessionCall"/> object representing the callee side.
        /// </summary>
        public ISessionCall Callee => _sessionVariables.Callee;

        /// <summary>
        /// Gets the redirection info for a forwarded session.
        /// </summary>
        public RedirectionInfo RedirectionInfo => _session.RedirectionInfo;

        /// <summary>
        /// Gets the object responsible for exchanging media streams between called parties.
        /// </summary>
        public RelaySession RelaySession => (_session as SwitchSession)?.RelaySession;

        /// <summary>
        /// Gets the session ID of the master session.
        /// </summary>
        public string MasterSessionID { get; private set; }

        /// <summary>
        /// Gets the session ID of the parent session or null if there is no parent session.
        /// </summary>
        public string ParentSessionID { get; private set; }

        /// <summary>
        /// Gets the ID of this session.
        /// </summary>
        public string SessionID { get; private set; }

        /// <summary>
        /// Gets the session ID of the transferred session or null if this session was not transferred.
        /// </summary>
        public string TransferredSessionID { get; private set; }
        public string TransferredSessionID2 { get; private set; }

        /// <summary>
        /// The last completed state of the call.
        /// </summary>
        public SessionState SessionState { get; private set; }

        /// <summary>
        /// Gets the object containing informations about the caller.
        /// </summary>
        public CallInfo CallerInfo { get; private set; }

        /// <summary>
        /// Gets the object containing informations about the callee.
        /// </summary>
        public CallInfo CalleeInfo { get; private set; }

        /// <summary>
        /// Gets the time when the object was created.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Gets how long the previous session state lasted.
        /// </summary>
        public TimeSpan StateDuration { get; private set; }

        /// <summary>
        /// Gets the information about how long the dialed extension was ringing.
        /// </summary>
        public TimeSpan RingDuration
        {
            // Stored ring time plus, while still ringing, the time since the last state change;
            // for example nothing stored and 8 s into ringing gives 8 s.
            get
            {
                lock (_sessionVariables.Sync)
                {
                    var retVal = _ringDurationSum;

                    if (SessionState.IsRinging())
                        retVal += DateTime.Now.Subtract(_lastStateTime);

                    return retVal;
                }
            }
        }

        /// <summary>
        /// Gets the information about how long the call lasted.
        /// </summary>
        /// <remarks>
        /// The value contains the time of the pure conversation between the parties.
        /// If the talk time was not specified, it will have a zero value.
        /// </remarks>
        public TimeSpan TalkDuration
        {
            // Banked talk time plus the live InCall period; for example 50 s banked and 15 s into
            // the current InCall period gives 65 s.
            get
            {
                lock (_sessionVariables.Sync)
                {
                    var retVal = _talkDurationSum;

                    if (SessionState == SessionState.InCall)
                        retVal += DateTime.Now.Subtract(_lastStateTime);

                    return retVal;
                }
            }
        }

        SessionCreationMode IUpperSession.SessionCreationMode
        {
            get { return this.SessionCreationMode; }
        }

        /// <exclude />
        public void SwitchSubsession()
        {
            (_session as SwitchSession)?.SwitchSubsession();
        }

        /// <summary>
        /// Equality and hashing use SessionID only, so two instances with the same ID count as one
        /// session in sets and dictionaries.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CallSession Sess)) return false;

            if (!SessionID.Equals(Sess.SessionID)) return false;

            return true;
        }
        public override int GetHashCode()
        {
            return SessionID.GetHashCode();
        }

        /// <summary>
        /// Formats as the session ID, the caller's extension ID and the callee's extension ID
        /// joined by hyphens.
        /// </summary>
        public override string ToString()
        {
            return $"{SessionID}-{Caller.Owner.ExtensionID}-{Callee.Owner.ExtensionID}";
        }

        #region Session creation

        /// <summary>
        /// Builds the session around a new SwitchSession for the two legs, storing ringTime in the
        /// session variables. Without sessionIds a freshly generated ID serves as both master and
        /// session ID; with them, the master, parent, session and both transferred IDs are copied
        /// as given.
        /// </summary>
        public CallSession(ISessionCall caller, ISessionCall callee, SessionMode mode, SessionDependencies dependencies, int ringTime = 60, SessionIds sessionIds = null)
        {
            _dependencies = dependencies;
            _sessionContainer = dependencies.SessionContainer;
            _sessionVariables = new SessionVariables(caller, callee, ringTime);

            CallerInfo = new CallInfo(caller);
            CalleeInfo = new CallInfo(callee);

            StartTime = DateTime.Now;

            if (sessionIds == null)
            {
                MasterSessionID = UniqueIdGenerator.GenerateId();
                SessionID = MasterSessionID;
            }
            else
            {
                MasterSessionID = sessionIds.MasterSessionId;
                ParentSessionID = sessionIds.ParentSessionId;
                SessionID = sessionIds.SessionId;
                TransferredSessionID = sessionIds.TransferredSession;
                TransferredSessionID2 = sessionIds.TransferredSession2;
            }


#pragma warning disable 0472
            // Covers sessionIds supplied without a SessionId, so the logger name and scheduler
            // below get a generated ID instead of null.
            if (SessionID == null)
            {
                SessionID = UniqueIdGenerator.GenerateId();
            }
#pragma warning restore 0472
            _logger = LogManager.GetLogger($"{LoggerPrefix}.{SessionID}");

            // Changes the shared dependencies object, so the sub-session created below receives
            // this session's scheduler.
            dependencies.Scheduler = new SessionTaskScheduler(SessionID);

            // Creation mode comes from the legs' current states: both in a call gives
            // AttendedTransfer, only the caller gives BlindTransfer, and any other case, the
            // callee alone in a call included, gives Normal.
            if (caller.CallState.IsInCall() && callee.CallState.IsInCall())
                SessionCreationMode = SessionCreationMode.AttendedTransfer;
            else if (caller.CallState.IsInCall())
                SessionCreationMode = SessionCreationMode.BlindTransfer;
            else
                SessionCreationMode = SessionCreationMode.Normal;


            // Current and previous state both start as Created, so the first change reports
            // Created as the previous state.
            _prevSessionState = SessionState.Created;
            SessionState = SessionState.Created;
            reasonPhrases = new SIPReasonPhrases();

            // The subscription routes each state change of the sub-session into SetSessionState
            // until CloseSubSession removes it.
            _session = new SwitchSession(this, mode, _sessionVariables, _dependencies);
            _session.SessionStateChanged += Session_SessionStateChanged;

            LogManager.LogWithCode(_logger, 85000, CallerInfo.Owner.ExtensionID, CalleeInfo.DialInfo.CallerID,
                Callee.Owner.ExtensionID, CalleeInfo.DialInfo.Dialed, MasterSessionID, ParentSessionID, mode, SessionCreationMode, CallerInfo.CallID, CalleeInfo.CallID);

            // The debug text lists the parties, the caller ID, the dialled number, both modes, the
            // parent ID when present and both leg call IDs.
            StringBuilder sb = new StringBuilder();
            sb.Append("Created");
            sb.Append("; Caller:" + CallerInfo.Owner.ToString());
            sb.Append("; Caller ID:" + CalleeInfo.DialInfo.CallerID);
            sb.Append("; Called:" + Callee.Owner.ToString());
            sb.Append("; Dialed:" + CalleeInfo.DialInfo.Dialed);
            sb.Append("; Mode: " + mode.ToString());
            sb.AppendLine("; Creation mode:" + SessionCreationMode.ToString());
            if (!String.IsNullOrEmpty(ParentSessionID))
            {
                sb.AppendLine("Parent session ID: " + ParentSessionID);
            }
            sb.AppendLine("Caller leg call ID:" + CallerInfo.CallID);
            sb.AppendLine("Called leg call ID:" + CalleeInfo.CallID);

            OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "]", sb.ToString());
        }

        #endregion Session creation

        /// <summary>
        /// Sets the timing baseline before starting the sub-session, so the first StateDuration and
        /// any ring time are measured from here rather than from construction.
        /// </summary>
        public virtual void Start()
        {
            lock (_sessionVariables.Sync)
            {
                LogManager.LogWithCode(_logger, 85023);

                _lastStateTime = DateTime.Now;
                _session.Start();
            }
        }

        #region Redirection

        /// <summary>
        /// Answers the caller leg at once with a redirection response whose status code is the
        /// numeric value of redirection.Type, then marks the session Redirected through the normal
        /// SetSessionState path.
        /// </summary>
        internal void StartWithRedirection(RedirectionInfo redirection, string reasonPhrase)
        {
            lock (_sessionVariables.Sync)
            {
                var args = new InviteResponseArgs(Callee.Owner.ExtensionID, (int)redirection.Type);
                args.ReasonPhrase = reasonPhrase;
                args.Details.RedirectionInfo = redirection;

                Caller.Start();
                Caller.Invite.SendResponse(args);
                SetSessionState(SessionState.Redirected);
            }
        }

        #endregion Redirection

        #region Error management

        /// <summary>
        /// Answers the caller leg with the given error, then maps its status code to a session
        /// state: 404 gives NotFound; 480, 486 and 600 give Busy; anything else, such as 503, gives
        /// Error. The code and phrase are passed on to listeners.
        /// </summary>
        internal void StartWithError(InviteResponseArgs lastError)
        {
            lock (_sessionVariables.Sync)
            {
                Caller.Start();
                Caller.Invite.SendResponse(lastError);

                SessionState ss = SessionState.Error;

                switch (lastError.StatusCode)
                {
                    case 404:
                        ss = SessionState.NotFound;
                        break;

                    case 480:
                    case 486:
                    case 600:
                        ss = SessionState.Busy;
                        break;
                }

                SetSessionState(ss, lastError.StatusCode, lastError.ReasonPhrase);
            }
        }

        #endregion Error management

        #region SwitchSession

        public event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        /// <summary>
        /// A non-zero status code from the sub-session is passed on with its phrase; zero means a
        /// plain state change.
        /// </summary>
        private void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            if (e.StatusCode != 0)
            {
                SetSessionState(e.SessionState, e.StatusCode, e.ReasonPhrase);
                return;
            }

            SetSessionState(e.SessionState);
        }

        /// <summary>
        /// Must run before the state field changes, because it reads the outgoing state. Moving
        /// from a ringing state to InCall replaces the ring sum with the time spent ringing, for
        /// example 12 s.
        /// </summary>
        private void UpdateStateTime(SessionState newState)
        {
            if (newState == SessionState.InCall && SessionState.IsRinging())
            {
                _ringDurationSum = DateTime.Now.Subtract(_lastStateTime);
                LogManager.LogWithCode(_logger, 85032, _ringDurationSum);
            }

            // Talk time is banked on every state change from InCall, a repeated InCall included,
            // so talk periods around hold or transfer states add up. For example, 30 s of talk,
            // then hold, then 20 s more gives 50 s.
            if (SessionState == SessionState.InCall)
                _talkDurationSum += DateTime.Now.Subtract(_lastStateTime);


            // StateDuration becomes the length of the state being left, and the baseline moves to
            // now.
            var now = DateTime.Now;
            StateDuration = now - _lastStateTime;
            _lastStateTime = now;
        }

        /// <summary>
        /// Reports the already-updated state together with the state it replaced.
        /// </summary>
        private void OnSessionStateChanged(int statusCode, string reason)
        {
            var args = new SessionStateChangeEventArgs(SessionState, statusCode, reason);
            args.PreviousSessionState = _prevSessionState;

            SessionStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Central state transition, run under the session lock. Once an ended state is reached,
        /// every later call returns at once without logging a change, raising an event or closing
        /// anything.
        /// </summary>
        public void SetSessionState(SessionState newState, int statusCode = 0, string reason = "")
        {
            lock (_sessionVariables.Sync)
            {
                LogManager.LogWithCode(_logger, 85030, SessionState, newState);

                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] State changed from " + OzA_NiceTypeName.Get(SessionState) + " to " + OzA_NiceTypeName.Get(newState));

                if (SessionState.IsSessionEnded())
                    return;

                // Keeps a pending transfer from being overwritten by InCall.
                if (SessionState == SessionState.TransferRequested &&
                    newState == SessionState.InCall)
                    return;
                // Sits before the repeated-state check, so a repeated TransferCompleted also sends
                // BYE if the transferor leg is still in a call.
                if (newState == SessionState.TransferCompleted && Transfer.Transferor.CallState.IsInCall())
                    Transfer.Transferor.Bye.SendBye();

                // The media snapshot and the timing update run even when the state is unchanged,
                // so a repeated state still refreshes CallInfo media data and restarts the timing
                // baseline.
                UpdateMediaDescription();
                UpdateStateTime(newState);

                // A repeated state stops here: no event is raised and the previous state is kept.
                if (SessionState == newState) return;

                // For example, status 486 with an empty reason takes its phrase from
                // reasonPhrases.
                if (statusCode != 0 && string.IsNullOrEmpty(reason))
                {
                    reason = reasonPhrases.GetReasonPhrase(statusCode);
                }

                LogManager.LogWithCode(_logger, 85029, newState);

                _prevSessionState = SessionState;
                SessionState = newState;

                // Entering an ended state closes the sub-session while the lock is still held.
                if (SessionState.IsSessionEnded())
                {
                    CloseSubSession();
                }
            }

            // The event and Closed are raised after this thread releases the lock, so handlers
            // that call back into the session do not run inside the transition.
            OnSessionStateChanged(statusCode, reason);

            if (SessionState.IsSessionEnded())
                OnClosed();
        }

        /// <summary>
        /// Copies each leg's media description and the sub-session's media info into CallerInfo and
        /// CalleeInfo, so they hold the values seen at the last state-change attempt.
        /// </summary>
        private void UpdateMediaDescription()
        {
            CallerInfo.MediaDescription = Caller.MediaDescription;
            CalleeInfo.MediaDescription = Callee.MediaDescription;

            CallerInfo.MediaInfo = _session.CallerMediaInfo;
            CalleeInfo.MediaInfo = _session.CalleeMediaInfo;

        }

        /// <exclude />
        public void UpdateSessionState(SessionState newState)
        {
        }

        #region Message

        public event EventHandler<Ozeki.Media.VoIPEventArgs<Message>> MessageSent;

        /// <summary>
        /// Relays a message sent by the sub-session to MessageSent subscribers.
        /// </summary>
        void IUpperSession.OnMessageSent(Message message)
        {
            MessageSent?.Invoke(this, new Ozeki.Media.VoIPEventArgs<Message>(message));
        }

        #endregion Message

        #endregion SwitchSession

        #region DTMF

        /// <summary>
        /// Sends out DTMF through the session.
        /// </summary>
        /// <param name="key">Contains an integer value coding the pressed DTMF key. 0-9 for regular keys, 10 for * and 11 for #.</param>
        /// <param name="party">
        /// Parameter shows, from which direction the DTMF is sent. Can be CallParty.Caller or CallParty.Callee.
        /// </param>
        /// <returns>
        /// Returns the success of message sending: true - if the message was sent. false - otherwise.
        /// </returns>
        public bool SendDTMF(int key, CallParty party)
        {
            // The party argument names the sender, so the INFO request goes out on the opposite
            // leg: a key from the caller is sent to the callee. The key is serialized as an
            // application/dtmf-relay body with the second DtmfSignal argument fixed at 240, and
            // true is returned once SendInfo has been called.
            lock (_sessionVariables.Sync)
            {
                LogManager.LogWithCode(_logger, 85012, party, key);
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] DTMF sent by " + party.ToString() + "; Key:" + key.ToString());

                string payload = ApplicationDtmfRelayParser.Serialize(new DtmfSignal(key, 240));

                var infoData = new InfoData("application", "dtmf-relay", payload);
                var info = new InfoRequestArgs() { Package = infoData };

                if (party == CallParty.Caller)
                    _sessionVariables.Callee.Info.SendInfo(info);
                else
                    _sessionVariables.Caller.Info.SendInfo(info);

                return true;
            }
        }

        #endregion DTMF

        #region Transfer

        /// <summary>
        /// Transfer currently tracked by the sub-session; SetSessionState reads its Transferor when
        /// TransferCompleted arrives.
        /// </summary>
        public Transfer Transfer => _session.Transfer;

        /// <summary>
        /// Accept, notify and reject each write log entries and then pass the decision to the
        /// sub-session under the session lock.
        /// </summary>
        public virtual void AcceptTransfer()
        {
            lock (_sessionVariables.Sync)
            {
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Transfer accepted.");
                LogManager.LogWithCode(_logger, 85024);
                _session.AcceptTransfer();
            }
        }

        public virtual void NotifyTransferState(TransferState transferState)
        {
            lock (_sessionVariables.Sync)
            {
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Transfer state: " + OzA_NiceTypeName.Get(transferState));
                LogManager.LogWithCode(_logger, 85026, transferState);
                _session.NotifyTransferState(transferState);
            }
        }

        public virtual void RejectTransfer()
        {
            lock (_sessionVariables.Sync)
            {
                OzLogger.Log(CallManager.LogSource, LogLevel.Info, "[Session " + SessionID + "] Transfer rejected.");
                LogManager.LogWithCode(_logger, 85025);
                _session.RejectTransfer();
            }
        }

        /// <exclude />
        internal void ForceTransfer(Transfer transfer)
        {
            lock (_sessionVariables.Sync)
            {
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Forcing transfer.");
                _session.ForceTransfer(transfer);
            }
        }

        /// <summary>
        /// Hands a re-INVITE from one leg to the sub-session without taking the session lock.
        /// </summary>
        void IUpperSession.OnReInviteRequested(CallParty side, ISessionCall sender, InviteArgs args, bool ignoreReInviteFinished)
        {
            this._session.SendReInvite(side, sender, args);
        }

        /// <exclude />
        public void SendPBXReInvite()
        {
            (_session as SwitchSession)?.SendPBXReInvite(CallParty.Caller);
        }

        /// <summary>
        /// Performs an attended transfer with the party shared by this session and the target session.
        /// </summary>
        /// <param name="targetSessionID">The ID of the target session.</param>
        /// <returns>True if the transfer was started; otherwise false.</returns>
        public bool AttendedTransfer(string targetSessionID)
        {
            // Needs this session to be in a call and the target session to be found by ID; either
            // failure returns false.
            lock (_sessionVariables.Sync)
            {
                if (!SessionState.IsInCall())
                {
                    LogManager.LogWithCode(_logger, 85005, targetSessionID, SessionState);
                    return false;
                }

                CallSession TargetSession = _sessionContainer.GetInternalSession(targetSessionID);
                if (TargetSession == null)
                {
                    LogManager.LogWithCode(_logger, 85006, targetSessionID);
                    return false;
                }

                ISessionCall transferor, transferee, joiner;

                CallParty targetParty;

                // Finds the party shared by both sessions by comparing owners in this fixed order.
                // The shared party becomes the transferor, its peer here becomes the transferee,
                // and the other party of the target session becomes the joiner. Example: this
                // session A to B and target A to C match on the callers, so A transfers B to C
                // with targetParty Callee. If no owner matches, false is returned.
                if (Caller.Owner.Equals(TargetSession.Caller.Owner))
                {
                    transferor = Caller;
                    transferee = Callee;
                    joiner = TargetSession.Callee;
                    targetParty = CallParty.Callee;
                }
                else if (Caller.Owner.Equals(TargetSession.Callee.Owner))
                {
                    transferor = Caller;
                    transferee = Callee;
                    joiner = TargetSession.Caller;
                    targetParty = CallParty.Caller;
                }
                else if (Callee.Owner.Equals(TargetSession.Caller.Owner))
                {
                    transferor = Callee;
                    transferee = Caller;
                    joiner = TargetSession.Callee;
                    targetParty = CallParty.Callee;
                }
                else if (Callee.Owner.Equals(TargetSession.Callee.Owner))
                {
                    transferor = Callee;
                    transferee = Caller;
                    joiner = TargetSession.Caller;
                    targetParty = CallParty.Caller;
                }
                else
                    return false;

                LogManager.LogWithCode(_logger, 85007, transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, joiner.Owner.ExtensionID, targetSessionID);

                _session.ThirdPartyAttendedTransfer(transferor, transferee, joiner, targetParty);

                return true;
            }
        }

        /// <summary>
        /// The parties are chosen explicitly: the side named by transferee is stored in the local
        /// transferor and the other leg in transfer, and target picks the joiner's side in the
        /// target session. False is returned if the target session is missing.
        /// </summary>
        public bool AttendedTransfer(CallParty transferee, string targetSessionID, CallParty target)
        {
            lock (_sessionVariables.Sync)
            {
                var TargetSession = _sessionContainer.GetInternalSession(targetSessionID);

                if (TargetSession == null)
                {
                    OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Attended transfer not possible. Target session not found. TargetSessionID: " + targetSessionID);
                    LogManager.LogWithCode(_logger, 85006, targetSessionID);
                    return false;
                }

                ISessionCall transfer, transferor;

                if (transferee == CallParty.Callee)
                {
                    transfer = Caller;
                    transferor = Callee;
                }
                else
                {
                    transfer = Callee;
                    transferor = Caller;
                }

                var joiner = target == CallParty.Callee ? TargetSession.Callee : TargetSession.Caller;
                // Refuses to join an extension to itself.
                if (joiner.Owner.Equals(transferor.Owner))
                    return false;

                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Attended transfer requested by " + transfer.Owner.ToString() + "; Transferring " + transferor.Owner?.ToString() + "; To " + joiner.Owner?.ToString() + "; TargetSessionID: " + targetSessionID);
                LogManager.LogWithCode(_logger, 85007, transfer.Owner.ExtensionID, transferor.Owner.ExtensionID, joiner.Owner.ExtensionID, targetSessionID);

                _session.ThirdPartyAttendedTransfer(transfer, transferor, joiner, target);

                return true;
            }
        }

        public event EventHandler<SessionAttendedTransferEventArgs> AttendedTransferRequest;

        /// <summary>
        /// Logs every request but raises AttendedTransferRequest only while the sub-session's
        /// transfer is an AttendedTransfer.
        /// </summary>
        protected virtual void OnAttendedTransferRequest(ISessionCall transferor, ISessionCall transferee, ISessionCall target)
        {
            LogManager.LogWithCode(_logger, 85027, transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target.Owner.ExtensionID);
            if (_session.Transfer is AttendedTransfer)
            {
                AttendedTransferRequest?.Invoke(this, new SessionAttendedTransferEventArgs(transferor, transferee, target));
            }
        }

        void IUpperSession.OnAttendedTransferRequested(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            OnAttendedTransferRequest(transferor, transferee, target);
        }

        void IUpperSession.OnRedirected(RedirectionInfo redirectionInfo)
        {
        }

        public event EventHandler<SessionBlindTransferEventArgs> BlindTransferRequest;

        /// <summary>
        /// Logs the request and raises BlindTransferRequest with no check on the transfer type.
        /// </summary>
        protected virtual void OnBlindTransferRequest(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            LogManager.LogWithCode(_logger, 85060, transferor.Owner.ExtensionID, transferee.Owner.ExtensionID, target);
            OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Blind transfer requested by " + transferor.Owner.ToString() + "; Send " + transferee.Owner.ToString() + "; To: " + target.ToString());
            BlindTransferRequest?.Invoke(this, new SessionBlindTransferEventArgs(transferor, transferee, target));
        }

        void IUpperSession.OnBlindTransferRequested(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            OnBlindTransferRequest(transferor, transferee, target);
        }
        /// <summary>
        /// Requires a non-empty target and an in-call state, and each failure logs and returns
        /// false. The side named by transferor sends the transfer and the other leg is moved;
        /// BlindTransferArgs carries the sender's extension ID and the target.
        /// </summary>
        public bool BlindTransfer(CallParty transferor, string target)
        {
            lock (_sessionVariables.Sync)
            {
                if (string.IsNullOrEmpty(target))
                {
                    OzLogger.Log(CallManager.LogSource, LogLevel.Info, "[Session " + SessionID + "] Blind transfer failed. No transfer target specified.");
                    LogManager.LogWithCode(_logger, 85002, transferor, target);
                    return false;
                }

                if (!SessionState.IsInCall())
                {
                    OzLogger.Log(CallManager.LogSource, LogLevel.Info, "[Session " + SessionID + "] Blind transfer failed. Cannot transfer while the call is being established.");
                    LogManager.LogWithCode(_logger, 85004, transferor, target, SessionState);
                    return false;
                }

                ISessionCall transfer, transferee;

                if (transferor == CallParty.Caller)
                {
                    transfer = Caller;
                    transferee = Callee;
                }
                else
                {
                    transfer = Callee;
                    transferee = Caller;
                }

                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Blind transfer requested by " + transfer.Owner.ToString() + "; Transferring " + transferee.Owner?.ToString() + "; To " + target);
                LogManager.LogWithCode(_logger, 85003, transferor, transferee.Owner.ExtensionID, target);

                _session.ThirdPartyBlindTransfer(transfer, transferee, new BlindTransferArgs(transfer.Owner.ExtensionID, target));
                return true;
            }
        }

        /// <summary>
        /// Forwards a call while it's in the Ringing or Setup state.
        /// </summary>
        /// <remarks>
        /// Forwarding while in one of these states result in a
        /// "302 Moved temporarily" redirection response to the designated caller.
        /// This message contains the forwarding target,
        /// so that the calling party may make another attempt at establishing
        /// the call.
        /// Forwarding a session is only possible until the CallSession object exists.
        /// </remarks>
        /// <param name="target">The forwarding target.</param>
        /// <returns>True if the call was forwarded; otherwise false.</returns>
        public bool Forward(string target)
        {
            // Allowed only while ringing or in setup; the sub-session then sends a
            // MovedTemporarily redirection that names target.
            lock (_sessionVariables.Sync)
            {
                if (!SessionState.IsRinging() && !SessionState.IsSetup())
                {
                    OzLogger.Log(CallManager.LogSource, LogLevel.Info, "[Session " + SessionID + "] Forward not possible, because is call is not ringing nor is in setup state.");
                    LogManager.LogWithCode(_logger, 85011, target);
                    return false;
                }

                LogManager.LogWithCode(_logger, 85033, target);
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Forwarding call to " + target);
                var info = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
                _session.ThirdPartyRedirection(info);

                return true;
            }
        }
        #endregion Transfer

        /// <summary>
        /// Attempts to hold the conversation temporarily while the other party is waiting.
        /// </summary>
        public bool Hold()
        {
            // Refused outside an in-call state; otherwise the result comes from the sub-session.
            lock (_sessionVariables.Sync)
            {
                if (!SessionState.IsInCall())
                {
                    OzLogger.Log(CallManager.LogSource, LogLevel.Info, "[Session " + SessionID + "] Hold not possible: Call establishment in progress.");
                    return false;
                }

                LogManager.LogWithCode(_logger, 85008);
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Hold.");
                return _session.Hold();
            }
        }

        /// <summary>
        /// Restarts the media flow between the parties.
        /// </summary>
        public bool Unhold()
        {
            // Same rule as Hold: refused outside an in-call state, otherwise the sub-session's
            // result.
            lock (_sessionVariables.Sync)
            {
                if (!SessionState.IsInCall())
                {
                    OzLogger.Log(CallManager.LogSource, LogLevel.Info, "[Session " + SessionID + "] Unhold not possible: Call establishment in progress.");
                    return false;
                }

                LogManager.LogWithCode(_logger, 85009);
                OzLogger.Log(CallManager.LogSource, LogLevel.Debug, "[Session " + SessionID + "] Unhold.");
                return _session.Unhold();
            }
        }

        #region Media

        /// <summary>
        /// The media connect and disconnect calls skip the session lock. Around the sub-session's
        /// result they only add a log entry, with a different code for success and for failure.
        /// </summary>
        public bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            bool result = _session.ConnectAudioReceiver(side, receiver);

            if (result)
            {
                LogManager.LogWithCode(_logger, 85015, side, receiver, receiver.GetHashCode());
            }
            else
            {
                LogManager.LogWithCode(_logger, 85017, side, receiver, receiver.GetHashCode());
            }

            return result;
        }

        public bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver)
        {
            bool result = _session.DisconnectAudioReceiver(side, receiver);

            if (result)
            {
                LogManager.LogWithCode(_logger, 85016, side, receiver, receiver.GetHashCode());
            }
            else
            {
                LogManager.LogWithCode(_logger, 85018, side, receiver, receiver.GetHashCode());
            }

            return result;
        }

        public bool ConnectAudioSender(CallParty side, IAudioSender sender)
        {
            bool result = _session.ConnectAudioSender(side, sender);

            if (result)
            {
                LogManager.LogWithCode(_logger, 85019, side, sender, sender.GetHashCode());
            }
            else
            {
                LogManager.LogWithCode(_logger, 85020, side, sender, sender.GetHashCode());
            }

            return result;
        }

        public bool DisconnectAudioSender(CallParty side, IAudioSender sender)
        {
            bool result = _session.DisconnectAudioSender(side, sender);

            if (result)
            {
                LogManager.LogWithCode(_logger, 85021, side, sender, sender.GetHashCode());
            }
            else
            {
                LogManager.LogWithCode(_logger, 85022, side, sender, sender.GetHashCode());
            }

            return result;
        }

        public bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            var result = _session.ConnectVideoReceiver(side, receiver);

            if (result)
            {
                LogManager.LogWithCode(_logger, 85070, side, receiver, receiver.GetHashCode());
            }
            else
            {
                LogManager.LogWithCode(_logger, 85071, side, receiver, receiver.GetHashCode());
            }

            return result;
        }

        public bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver)
        {
            var result = _session.DisconnectVideoReceiver(side, receiver);

            if (result)
            {
                LogManager.LogWithCode(_logger, 85072, side, receiver, receiver.GetHashCode());
            }
            else
            {
                LogManager.LogWithCode(_logger, 85073, side, receiver, receiver.GetHashCode());
            }

            return result;
        }

        #endregion Media

        #region Close and dispose

        /// <summary>
        /// Returns if there is no sub-session. Otherwise it closes the sub-session before
        /// unsubscribing, so state events raised while closing still arrive here and later ones do
        /// not.
        /// </summary>
        private void CloseSubSession()
        {
            if (_session == null)
                return;

            _session.Close();
            _session.SessionStateChanged -= Session_SessionStateChanged;
        }

        internal event EventHandler Closed;

        /// <summary>
        /// Called after SetSessionState moves the session into an ended state, outside the lock.
        /// </summary>
        private void OnClosed()
        {
            LogManager.LogWithCode(_logger, 85028);
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets Aborted on the sub-session first and then lets it hang up, both under the session
        /// lock.
        /// </summary>
        public void CloseWithHangUp()
        {
            lock (_sessionVariables.Sync)
            {
                LogManager.LogWithCode(_logger, 85013);

                // INFO: the state has to be set to Aborted because when CloseWithHungUp is called, the call part which calls this will handle the call end.
                // That is why we need to raise the SessionStateChange event at the other call part so the call can be ended from the other side as well.
                ((IStatefulSession)_session).SetSessionState(SessionState.Aborted, 0, null);

                _session.CloseWithHangUp();
            }
        }

        /// <summary>
        /// Closes and unsubscribes the sub-session before setting Aborted, so state changes it
        /// raises afterward no longer reach this session. SetSessionState then calls
        /// CloseSubSession once more if Aborted is a new ended state.
        /// </summary>
        public void Close()
        {
            LogManager.LogWithCode(_logger, 85014);
            // Closed is raised by SetSessionState when the state becomes Aborted; a session that
            // had already ended raised it then.
            lock (_sessionVariables.Sync)
            {
                CloseSubSession();
                SetSessionState(SessionState.Aborted);
            }
        }

        #endregion Close and dispose
    }
}
