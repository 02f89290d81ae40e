using System;
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The signalling of a PBX session between its two legs: the caller's INVITE is taken, the
    /// callee is invited with the caller's offer, the callee's ringing and answer go back to the
    /// caller, a failure, the ring time running out, a cancel or a hang-up ends the session (and the
    /// other leg), SIP INFO and a party's re-INVITE (hold) go on to the other leg, and transfers,
    /// also those a party asks by REFER, are asked of the session above. In
    /// <see cref="SessionMode.ForceP2P"/> each SIP leg is offered the other's media description, so
    /// the parties' media goes between them; otherwise, or where a leg is the PBX's own, the media
    /// goes through the <see cref="RelaySession"/>.
    /// </summary>
    public class SwitchSession : ISubSession, IStatefulSession
    {
        private readonly CallSession _upper;
        private readonly SessionMode _mode;
        private readonly SessionVariables _variables;
        private readonly SessionDependencies _dependencies;
        private Timer _ringTimer;
        private SessionState _state = SessionState.Created;
        private bool _closed;
        private bool _relay;

        /// <summary>Creates the sub-session of the session.</summary>
        public SwitchSession(CallSession upper, SessionMode mode, SessionVariables variables, SessionDependencies dependencies)
        {
            _upper = upper;
            _mode = mode;
            _variables = variables;
            _dependencies = dependencies;
            RelaySession = new RelaySession(variables.Caller, variables.Callee);
        }

        private ISessionCall Caller => _variables.Caller;
        private ISessionCall Callee => _variables.Callee;

        /// <summary>The relay of the legs' media.</summary>
        public RelaySession RelaySession { get; private set; }

        /// <inheritdoc />
        public event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;

        /// <inheritdoc />
        public CallMediaInfo CallerMediaInfo => CallMediaInfo.FromMediaDescription(Caller.MediaDescription);

        /// <inheritdoc />
        public CallMediaInfo CalleeMediaInfo => CallMediaInfo.FromMediaDescription(Callee.MediaDescription);

        /// <inheritdoc />
        public Transfer Transfer { get; private set; }

        /// <inheritdoc />
        public RedirectionInfo RedirectionInfo { get; private set; }

        /// <summary>Takes the caller's INVITE, invites the callee and starts the ring time.</summary>
        public void Start()
        {
            Caller.CallStateChanged += Caller_CallStateChanged;
            Callee.CallStateChanged += Callee_CallStateChanged;
            Caller.Info.InfoReceived += Caller_InfoReceived;
            Callee.Info.InfoReceived += Callee_InfoReceived;
            Caller.Invite.ReInviteReceived += Caller_ReInviteReceived;
            Callee.Invite.ReInviteReceived += Callee_ReInviteReceived;
            SetTransferRequestHandler(Caller, CallerTransferRequested, null);
            SetTransferRequestHandler(Callee, CalleeTransferRequested, null);
            _relay = _mode != SessionMode.ForceP2P || !(Caller is SIPCall) || !(Callee is SIPCall) || Caller.MediaDescription == null;
            Caller.Start();
            // A caller that ended already (a forwarded one) is not connected; legs both in a call
            // already (an attended transfer) are joined at once, each re-INVITEd with the media it
            // is to send to.
            if (Caller.CallState.IsCallEnded())
            {
                SetSessionState(SessionState.Cancelled, 0, null);
                return;
            }
            if (Callee.CallState.IsInCall())
            {
                if (_relay)
                    RelaySession.Start();
                Caller.Invite.SendReInvite(new InviteArgs(Caller.DialInfo, MediaFor(Caller, Callee)));
                Callee.Invite.SendReInvite(new InviteArgs(Callee.DialInfo, MediaFor(Callee, Caller)));
                SetSessionState(SessionState.InCall, 0, null);
                return;
            }
            SetSessionState(SessionState.Setup, 0, null);
            if (!Callee.Invite.SendInitialInvite(new InviteArgs(Callee.DialInfo, MediaFor(Callee, Caller))))
            {
                SetSessionState(SessionState.Error, (int)ResponseCodes.ServerInternalError, null);
                return;
            }
            int ringTime = _variables.RingTime > 0 ? _variables.RingTime : 60;
            _ringTimer = new Timer(_ => RingTimeElapsed(), null, ringTime * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// The media the leg is offered: the other's description, or for a SIP leg of a relayed
        /// session none (the leg's own media at the PBX).
        /// </summary>
        private MediaDescription MediaFor(ISessionCall leg, ISessionCall other)
        {
            return _relay && leg is SIPCall ? null : other.MediaDescription;
        }

        /// <summary>The description with its direction set (null for none).</summary>
        private static MediaDescription Directed(MediaDescription description, MediaDirection direction)
        {
            if (description == null)
                return null;
            return new MediaDescription(SDPMessage.Parse(CallOfferAnswer.WithDirection(description.SDP.ToString(), direction)));
        }

        private void Schedule(Action action)
        {
            if (_dependencies.Scheduler != null)
                _dependencies.Scheduler.Schedule(action);
            else
                action();
        }

        private void RingTimeElapsed()
        {
            Schedule(() =>
            {
                if (!_state.IsSetup() && !_state.IsRinging())
                    return;
                Callee.HangUp();
                SetSessionState(SessionState.NotAnswered, (int)ResponseCodes.TemporarilyUnavailable, null);
            });
        }

        private void StopRingTimer()
        {
            _ringTimer?.Dispose();
            _ringTimer = null;
        }

        private void Callee_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            Schedule(() => OnCalleeState(e));
        }

        private void OnCalleeState(CallStateChangedArgs e)
        {
            if (_closed)
                return;

            if (e.State.IsRinging())
            {
                Caller.Invite.SendResponse(new InviteResponseArgs(Callee.Owner.ExtensionID, (int)ResponseCodes.Ringing));
                SetSessionState(SessionState.Ringing, 0, null);
                return;
            }

            if (e.State == CallState.InCall && (_state.IsSetup() || _state.IsRinging()))
            {
                StopRingTimer();
                if (_relay)
                    RelaySession.Start();
                SetSessionState(SessionState.InCall, 0, null);
                // A caller in a call already (a transferred one) is offered the callee's media by re-INVITE.
                if (Caller.CallState.IsInCall())
                {
                    Caller.Invite.SendReInvite(new InviteArgs(Caller.DialInfo, MediaFor(Caller, Callee)));
                    return;
                }
                var answer = new InviteResponseArgs(Callee.Owner.ExtensionID, (int)ResponseCodes.OK);
                answer.Details.MediaDescription = MediaFor(Caller, Callee);
                Caller.Invite.SendResponse(answer);
                return;
            }

            if (OnHoldChanged(e, SessionState.CalleeHeld))
                return;

            if (!e.State.IsCallEnded() || IsTransferor(Callee))
                return;

            StopRingTimer();
            if (_state.IsInCall())
            {
                Caller.HangUp();
                SetSessionState(SessionState.CalleeHungUp, 0, null);
                return;
            }

            // A session the call manager does not hold (the licence extension's) is not re-routed:
            // its caller gets the callee's failure here.
            if (_dependencies.SessionContainer.Exists(_upper) == null)
                Caller.Invite.SendResponse(new InviteResponseArgs(Callee.Owner.ExtensionID, e.StatusCode >= 300 ? e.StatusCode : (int)ResponseCodes.BusyHere));
            SetSessionState(FailureState(e), e.StatusCode, e.Reason);
        }

        /// <summary>The state of a callee that ended before the answer, by its state and status code.</summary>
        private SessionState FailureState(CallStateChangedArgs e)
        {
            if (e.State == CallState.Forwarded || (e.StatusCode >= 300 && e.StatusCode < 400))
            {
                RedirectionInfo = RedirectionInfo ?? new RedirectionInfo(RedirectionType.MovedTemporarily, e.Reason);
                return SessionState.Redirected;
            }

            switch (e.StatusCode)
            {
                case 404:
                case 410:
                case 484:
                    return SessionState.NotFound;
                case 408:
                case 480:
                    return SessionState.NotAnswered;
                case 486:
                case 600:
                case 603:
                    return SessionState.Busy;
            }

            return e.State == CallState.Busy || e.State == CallState.Rejected ? SessionState.Busy : SessionState.Error;
        }

        private void Caller_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            Schedule(() =>
            {
                if (_closed)
                    return;
                if (OnHoldChanged(e, SessionState.CallerHeld))
                    return;
                if (!e.State.IsCallEnded() || IsTransferor(Caller))
                    return;
                StopRingTimer();
                bool inCall = _state.IsInCall();
                Callee.HangUp();
                SetSessionState(inCall ? SessionState.CallerHungUp : SessionState.Cancelled, 0, null);
            });
        }

        /// <summary>A leg held (the session goes to the held state given) or taken off hold (in a call again); false for other states.</summary>
        private bool OnHoldChanged(CallStateChangedArgs e, SessionState held)
        {
            if (e.State == CallState.RemoteHeld || e.State == CallState.InactiveHeld)
                SetSessionState(held, 0, null);
            else if (e.State == CallState.InCall && (_state == SessionState.CallerHeld || _state == SessionState.CalleeHeld))
                SetSessionState(SessionState.InCall, 0, null);
            else
                return false;
            return true;
        }

        /// <summary>True for the leg that leaves by the transfer going on: its end ends nothing else.</summary>
        private bool IsTransferor(ISessionCall leg)
        {
            var transfer = Transfer;
            return transfer != null && ReferenceEquals(transfer.Transferor, leg);
        }

        private void Caller_ReInviteReceived(object sender, InviteArgs e)
        {
            Schedule(() =>
            {
                if (!_closed)
                    ((IUpperSession)_upper).OnReInviteRequested(CallParty.Caller, Caller, e, false);
            });
        }

        private void Callee_ReInviteReceived(object sender, InviteArgs e)
        {
            Schedule(() =>
            {
                if (!_closed)
                    ((IUpperSession)_upper).OnReInviteRequested(CallParty.Callee, Callee, e, false);
            });
        }

        private bool CallerTransferRequested(string target, string replaces) => TransferRequested(CallParty.Caller, target, replaces);

        private bool CalleeTransferRequested(string target, string replaces) => TransferRequested(CallParty.Callee, target, replaces);

        /// <summary>
        /// A party asked by REFER to transfer the other: to the extension of the target's user
        /// part (blind), or with Replaces to the other party of the session whose leg the Replaces
        /// names (attended). True when the call manager lets the transfer go on.
        /// </summary>
        private bool TransferRequested(CallParty transferor, string target, string replaces)
        {
            if (_closed)
                return false;
            if (replaces == null)
            {
                string user = target.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) ? target.Substring(4) : target;
                return _upper.BlindTransfer(transferor, user.Split('@')[0]) && Transfer != null;
            }
            string callID = replaces.Split(';')[0].Trim();
            foreach (var session in _dependencies.SessionContainer.GetInternalSessions(callID))
            {
                if (!ReferenceEquals(session, _upper))
                    return _upper.AttendedTransfer(session.SessionID) && Transfer != null;
            }
            return false;
        }

        /// <summary>Sets the handler of the REFERs of a SIP leg's party, in place of the one expected.</summary>
        private static void SetTransferRequestHandler(ISessionCall leg, Func<string, string, bool> handler, Func<string, string, bool> expected)
        {
            var transfer = (leg as BaseAbstractCall)?.Transfer;
            if (transfer != null && (expected == null || transfer.TransferRequestHandler == expected))
                transfer.TransferRequestHandler = handler;
        }

        private void Caller_InfoReceived(object sender, InfoRequestArgs e)
        {
            Callee.Info.SendInfo(e);
        }

        private void Callee_InfoReceived(object sender, InfoRequestArgs e)
        {
            Caller.Info.SendInfo(e);
        }

        /// <summary>Sets the state and tells the session above of a change.</summary>
        public void SetSessionState(SessionState newState, int statusCode, string reason)
        {
            if (_state == newState)
                return;
            _state = newState;
            SessionStateChanged?.Invoke(this, new SessionStateChangeEventArgs(newState, statusCode, reason));
        }

        /// <summary>Stops the ring time and the relay, and lets go of the legs.</summary>
        public void Close()
        {
            if (_closed)
                return;
            _closed = true;
            StopRingTimer();
            RelaySession.Stop();
            Caller.CallStateChanged -= Caller_CallStateChanged;
            Callee.CallStateChanged -= Callee_CallStateChanged;
            Caller.Info.InfoReceived -= Caller_InfoReceived;
            Callee.Info.InfoReceived -= Callee_InfoReceived;
            Caller.Invite.ReInviteReceived -= Caller_ReInviteReceived;
            Callee.Invite.ReInviteReceived -= Callee_ReInviteReceived;
            SetTransferRequestHandler(Caller, null, CallerTransferRequested);
            SetTransferRequestHandler(Callee, null, CalleeTransferRequested);
        }

        /// <summary>Hangs up both legs and closes.</summary>
        public void CloseWithHangUp()
        {
            Close();
            Caller.HangUp();
            Callee.HangUp();
        }

        /// <summary>Holds the call: the relay stops passing the media, and each party is re-INVITEd sendonly.</summary>
        public bool Hold()
        {
            RelaySession.IsHeld = true;
            ReInviteBoth(MediaDirection.SendOnly);
            SetSessionState(SessionState.CallerHeld, 0, null);
            return true;
        }

        /// <summary>Takes the call off hold: the relay passes the media again, and each party is re-INVITEd sendrecv.</summary>
        public bool Unhold()
        {
            RelaySession.IsHeld = false;
            ReInviteBoth(MediaDirection.SendRecv);
            SetSessionState(SessionState.InCall, 0, null);
            return true;
        }

        private void ReInviteBoth(MediaDirection direction)
        {
            Caller.Invite.SendReInvite(new InviteArgs(Caller.DialInfo, Directed(Callee.MediaDescription, direction)));
            Callee.Invite.SendReInvite(new InviteArgs(Callee.DialInfo, Directed(Caller.MediaDescription, direction)));
        }

        /// <inheritdoc />
        public void ThirdPartyBlindTransfer(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target)
        {
            Transfer = new Transfer(TransferType.BlindTransfer, transferor, transferee);
            SetSessionState(SessionState.TransferRequested, 0, null);
            ((IUpperSession)_upper).OnBlindTransferRequested(transferor, transferee, target);
        }

        /// <inheritdoc />
        public void ThirdPartyAttendedTransfer(ISessionCall transferor, ISessionCall transferee, ISessionCall target, CallParty targetParty)
        {
            Transfer = new AttendedTransfer(transferor, transferee, target);
            SetSessionState(SessionState.TransferRequested, 0, null);
            ((IUpperSession)_upper).OnAttendedTransferRequested(transferor, transferee, target, targetParty);
        }

        /// <summary>Redirects the caller of a session not yet answered, and cancels the callee.</summary>
        public void ThirdPartyRedirection(RedirectionInfo redirectionInfo)
        {
            StopRingTimer();
            RedirectionInfo = redirectionInfo;
            var args = new InviteResponseArgs(Callee.Owner.ExtensionID, (int)redirectionInfo.Type);
            args.Details.RedirectionInfo = redirectionInfo;
            Caller.Invite.SendResponse(args);
            Callee.HangUp();
            ((IUpperSession)_upper).OnRedirected(redirectionInfo);
            SetSessionState(SessionState.Redirected, (int)redirectionInfo.Type, null);
        }

        /// <summary>
        /// The transfer goes on: the session is transferring, and for an attended transfer so is the
        /// session of the target, whose other party leaves when the transfer completes.
        /// </summary>
        public void AcceptTransfer()
        {
            SetSessionState(SessionState.Transferring, 0, null);
            if (Transfer is AttendedTransfer attended)
            {
                var target = _dependencies.SessionContainer.GetInternalSession(attended.Target);
                if (target != null && !ReferenceEquals(target, _upper))
                {
                    var partner = ReferenceEquals(target.Caller, attended.Target) ? target.Callee : target.Caller;
                    target.ForceTransfer(new Transfer(TransferType.AttendedTransfer, partner, attended.Target));
                }
            }
        }

        /// <summary>The transfer is refused: the call goes on as it was.</summary>
        public void RejectTransfer()
        {
            Transfer = null;
            _state = SessionState.InCall;
        }

        /// <summary>A completed transfer ends the session; a failed one leaves the call as it was.</summary>
        public void NotifyTransferState(TransferState transferState)
        {
            if (Transfer == null)
                return;
            if (transferState == TransferState.Completed)
                SetSessionState(SessionState.TransferCompleted, 0, null);
            else if (transferState != TransferState.Trying && transferState != TransferState.Accepted)
            {
                Transfer = null;
                SetSessionState(SessionState.InCall, 0, null);
            }
        }

        /// <summary>Makes the session a part of a transfer: it is transferring.</summary>
        public void ForceTransfer(Transfer transfer)
        {
            Transfer = transfer;
            SetSessionState(SessionState.Transferring, 0, null);
        }

        /// <summary>Hands the re-INVITE of a party on to the other leg.</summary>
        public void SendReInvite(CallParty side, ISessionCall sender, InviteArgs args)
        {
            (side == CallParty.Caller ? Callee : Caller).Invite.SendReInvite(args);
        }

        /// <summary>Moves the party's media onto the PBX by re-INVITE; the relay carries it.</summary>
        public void SendPBXReInvite(CallParty side)
        {
            var target = side == CallParty.Caller ? Caller : Callee;
            _relay = true;
            RelaySession.Start();
            target.Invite.SendReInvite(new InviteArgs(target.DialInfo, null));
        }

        /// <summary>Moves both parties' media onto the PBX by re-INVITE and connects it through the relay again.</summary>
        public void SwitchSubsession()
        {
            _relay = true;
            RelaySession.Stop();
            RelaySession.Start();
            Caller.Invite.SendReInvite(new InviteArgs(Caller.DialInfo, null));
            Callee.Invite.SendReInvite(new InviteArgs(Callee.DialInfo, null));
        }

        /// <inheritdoc />
        public bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver) => RelaySession.ConnectAudioReceiver(side, receiver);

        /// <inheritdoc />
        public bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver) => RelaySession.DisconnectAudioReceiver(side, receiver);

        /// <inheritdoc />
        public bool ConnectAudioSender(CallParty side, IAudioSender sender) => RelaySession.ConnectAudioSender(side, sender);

        /// <inheritdoc />
        public bool DisconnectAudioSender(CallParty side, IAudioSender sender) => RelaySession.DisconnectAudioSender(side, sender);

        /// <inheritdoc />
        public bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver) => RelaySession.ConnectVideoReceiver(side, receiver);

        /// <inheritdoc />
        public bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver) => RelaySession.DisconnectVideoReceiver(side, receiver);
    }

    /// <summary>
    /// Relays the media of the two legs of a session: what one leg receives is sent into the other
    /// (unless held), and listeners and sources connected to a party hear that party or speak to it.
    /// Legs that carry media (<see cref="IRelayLeg"/>) are the SIP calls and the PBX's own calls;
    /// other legs have none to relay.
    /// </summary>
    public class RelaySession
    {
        private readonly ISessionCall _caller;
        private readonly ISessionCall _callee;
        private readonly Dictionary<CallParty, List<IAudioReceiver>> _audioReceivers = new Dictionary<CallParty, List<IAudioReceiver>>
        {
            { CallParty.Caller, new List<IAudioReceiver>() }, { CallParty.Callee, new List<IAudioReceiver>() },
        };
        private readonly Dictionary<CallParty, List<IVideoReceiver>> _videoReceivers = new Dictionary<CallParty, List<IVideoReceiver>>
        {
            { CallParty.Caller, new List<IVideoReceiver>() }, { CallParty.Callee, new List<IVideoReceiver>() },
        };
        private readonly Dictionary<IAudioSender, EventHandler<AudioData>> _audioSenders = new Dictionary<IAudioSender, EventHandler<AudioData>>();
        private bool _started;

        /// <summary>Creates the relay of the legs.</summary>
        public RelaySession(ISessionCall caller, ISessionCall callee)
        {
            _caller = caller;
            _callee = callee;
        }

        /// <summary>True while the media between the legs is held back.</summary>
        public bool IsHeld { get; set; }

        private IRelayLeg Leg(CallParty party)
        {
            var leg = party == CallParty.Caller ? _caller : _callee;
            return leg as IRelayLeg;
        }

        /// <summary>Starts relaying.</summary>
        public void Start()
        {
            lock (_audioSenders)
            {
                if (_started)
                    return;
                _started = true;
            }
            if (Leg(CallParty.Caller) != null)
                Leg(CallParty.Caller).PartyMediaReceived += Caller_MediaDataReceived;
            if (Leg(CallParty.Callee) != null)
                Leg(CallParty.Callee).PartyMediaReceived += Callee_MediaDataReceived;
        }

        /// <summary>Stops relaying.</summary>
        public void Stop()
        {
            lock (_audioSenders)
            {
                if (!_started)
                    return;
                _started = false;
            }
            if (Leg(CallParty.Caller) != null)
                Leg(CallParty.Caller).PartyMediaReceived -= Caller_MediaDataReceived;
            if (Leg(CallParty.Callee) != null)
                Leg(CallParty.Callee).PartyMediaReceived -= Callee_MediaDataReceived;
        }

        private void Caller_MediaDataReceived(object sender, VoIPEventArgs<MediaData> e)
        {
            Relay(CallParty.Caller, e.Item);
        }

        private void Callee_MediaDataReceived(object sender, VoIPEventArgs<MediaData> e)
        {
            Relay(CallParty.Callee, e.Item);
        }

        private void Relay(CallParty from, MediaData data)
        {
            if (data is AudioData audio)
            {
                foreach (var receiver in Snapshot(_audioReceivers[from]))
                    receiver.OnDataReceived(this, audio);
            }
            else if (data is VideoData video)
            {
                foreach (var receiver in Snapshot(_videoReceivers[from]))
                    receiver.OnDataReceived(this, video);
            }

            if (!IsHeld)
                Leg(from == CallParty.Caller ? CallParty.Callee : CallParty.Caller)?.SendToParty(data);
        }

        private static List<T> Snapshot<T>(List<T> list)
        {
            lock (list)
                return new List<T>(list);
        }

        private static bool Add<T>(List<T> list, T item)
        {
            lock (list)
            {
                if (item == null || list.Contains(item))
                    return false;
                list.Add(item);
                return true;
            }
        }

        private static bool Remove<T>(List<T> list, T item)
        {
            lock (list)
                return list.Remove(item);
        }

        /// <summary>The receiver hears the party.</summary>
        public bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver) => Add(_audioReceivers[side], receiver);

        /// <summary>The receiver stops hearing the party.</summary>
        public bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver) => Remove(_audioReceivers[side], receiver);

        /// <summary>The receiver sees the party.</summary>
        public bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver) => Add(_videoReceivers[side], receiver);

        /// <summary>The receiver stops seeing the party.</summary>
        public bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver) => Remove(_videoReceivers[side], receiver);

        /// <summary>The sender's audio goes to the party (false when the party's leg carries no media).</summary>
        public bool ConnectAudioSender(CallParty side, IAudioSender sender)
        {
            var leg = Leg(side);
            if (leg == null || sender == null)
                return false;
            EventHandler<AudioData> handler = (s, data) => leg.SendToParty(data);
            lock (_audioSenders)
            {
                if (!_audioSenders.TryAdd(sender, handler))
                    return false;
            }
            sender.DataSent += handler;
            return true;
        }

        /// <summary>The sender's audio stops going to the party.</summary>
        public bool DisconnectAudioSender(CallParty side, IAudioSender sender)
        {
            EventHandler<AudioData> handler;
            lock (_audioSenders)
            {
                if (sender == null || !_audioSenders.Remove(sender, out handler))
                    return false;
            }
            sender.DataSent -= handler;
            return true;
        }
    }

    /// <summary>
    /// A leg of a session as the relay sees it: what its party says, and sending to its party.
    /// </summary>
    public interface IRelayLeg
    {
        /// <summary>Raised with what the leg's party says.</summary>
        event EventHandler<VoIPEventArgs<MediaData>> PartyMediaReceived;

        /// <summary>Sends media to the leg's party.</summary>
        void SendToParty(MediaData mediaData);
    }
}
