using System.Collections.Concurrent;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.Tests.Network;
using Ozeki.VoIP;
using Xunit;
using static Ozeki.Tests.VoIP.CallJobTests;
using static Ozeki.Tests.VoIP.PhoneLineJobTests;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// Calls of softphone lines through the PBX on 127.0.0.1: routed, a session, audio through
    /// the relay, hang-up.
    /// </summary>
    public class PbxJobTests
    {
        /// <summary>
        /// Owns one PBX composition and one softphone composition. Dispose closes both, so each
        /// test's `using` frees its ports.
        /// </summary>
        internal sealed class Pbx : IDisposable
        {
            /// <summary>A PBX whose sessions are in the mode (here the relay's, unless told).</summary>
            public Pbx(SessionMode mode = SessionMode.ForceRelay)
            {
                // The PBX gets a media port range from min to min + 39, taken from the loopback
                // helper's range.
                int min = Loopback.RangeStart();
                Port = Loopback.FreePort();
                Composition = new PBXComposition("127.0.0.1", Port, min, min + 39);
                // SIP transaction timers scale with T1. Lowering it makes retransmissions and
                // timeouts come sooner, so tests that wait for them stay short.
                Composition.SoftPhone.TransactionLayer.T1 = 100;
                Composition.CallManager.SessionMode = mode;
                // The phones are composed only after the PBX exists, so lines can be registered on
                // it at once.
                Phones = Compose();
            }

            public int Port { get; }
            public PBXComposition Composition { get; }
            public SoftPhoneComposition Phones { get; }

            /// <summary>A direct-IP line of the phones, known to the PBX as the extension.</summary>
            public AbstractPhoneLine Line(string extension)
            {
                // Each line gets its own free loopback port, and its SIP address names the
                // extension at that port.
                int port = Loopback.FreePort();
                var config = new DirectIPPhoneLineConfig("127.0.0.1", port, new SIPAddress(extension, "127.0.0.1:" + port), TransportType.Udp);
                var line = Phones.PhoneLineFactory.CreateDirectIPPhoneLine(config);
                // The PBX registers a SIP client extension built from the same config, so calls to
                // the extension are sent to this line's port. The assert fails the test if
                // registration is refused.
                Assert.True(Composition.ExtensionFactory.RegisterSIPClientExtension(Composition.ExtensionFactory.CreateSIPClientExtension(extension, config)));
                return line;
            }

            public void Dispose()
            {
                // Phones are closed before the PBX.
                Phones.Close();
                Composition.Close();
            }
        }

        [Fact]
        public void LineCallsLineThroughThePbx_SessionRelaysAudio_HangUpEndsBothLegs()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            var created = new BlockingCollection<ISession>();
            var closed = new BlockingCollection<ISession>();
            // Sessions created and closed are collected so the test can check that the same
            // session object is opened and later closed.
            pbx.Composition.CallManager.SessionCreated += (s, e) => created.Add(e.Item);
            pbx.Composition.CallManager.SessionClosed += (s, e) => closed.Add(e.Item);
            var incoming = new BlockingCollection<IPhoneCall>();
            bob.IncomingCall += (s, e) => incoming.Add(e.Item);

            IPhoneCall caller = alice.Dial("200@127.0.0.1:" + pbx.Port);
            var callerStates = States(caller);
            caller.Start();
            IPhoneCall callee = Next(incoming);
            var calleeStates = States(callee);
            // The session's caller and callee owners are the PBX extensions 100 and 200, not the
            // phone lines themselves.
            ISession session = Next(created);
            Assert.Equal("100", session.CallerInfo.Owner.ExtensionID);
            Assert.Equal("200", session.CalleeInfo.Owner.ExtensionID);
            // Ringing is awaited before the answer, so the caller sees the full
            // Ringing-then-InCall sequence.
            WaitFor(callerStates, CallState.Ringing);
            callee.Answer();
            WaitFor(callerStates, CallState.InCall);
            WaitFor(calleeStates, CallState.InCall);
            Assert.Equal(SessionState.InCall, session.SessionState);
            Assert.Contains(session, pbx.Composition.CallManager.ActiveSessions);
            // The routing history is keyed by the caller's call ID. A direct call holds only the
            // dialed extension.
            Assert.Equal(new[] { "200" }, pbx.Composition.CallManager.GetRoutingHistory(session.CallerInfo.CallID).Select(d => d.ExtensionID));

            CallJobTests.AssertAudioFlows(caller, callee, 440);
            CallJobTests.AssertAudioFlows(callee, caller, 1000);

            // A hang-up from the callee ends both phones' calls, closes this session with the
            // CalleeHungUp state and empties the active sessions.
            callee.HangUp();
            WaitFor(calleeStates, CallState.Completed);
            WaitFor(callerStates, CallState.Completed);
            Assert.Same(session, Next(closed));
            Assert.Equal(SessionState.CalleeHungUp, session.SessionState);
            Assert.Empty(pbx.Composition.CallManager.ActiveSessions);
        }

        /// <summary>The state the call ended in.</summary>
        private static CallStateChangedArgs Ended(BlockingCollection<CallStateChangedArgs> states)
        {
            CallStateChangedArgs args;
            do
            {
                Assert.True(states.TryTake(out args, TimeSpan.FromSeconds(5)), "The call did not end.");
            }
            while (!args.State.IsCallEnded());
            return args;
        }

        /// <summary>A dial plan that sends a busy or unanswered callee's caller on to a second extension.</summary>
        internal sealed class OnFailureTo : IDialplanProvider
        {
            private readonly string _next;
            public OnFailureTo(string next) { _next = next; }
            public string Name => "on failure";
            public IDialplanResult GetDestination(RouteInfo info) =>
                info.RouteState == RoutingState.Calling ? info.Dialed :
                info.RouteState == RoutingState.Busy && !info.PreExistingRouteSet.Contains(new Destination(_next)) ? new Destination(_next) : null;
            public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode) => defaultSessionMode;
        }

        [Fact]
        public void RoutingFailures_NotFound404_Busy486ReroutedThen486_NoAnswer480()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            AbstractPhoneLine carol = pbx.Line("300");
            var bobCalls = new BlockingCollection<IPhoneCall>();
            var carolCalls = new BlockingCollection<IPhoneCall>();
            bob.IncomingCall += (s, e) => bobCalls.Add(e.Item);
            carol.IncomingCall += (s, e) => carolCalls.Add(e.Item);
            var manager = pbx.Composition.CallManager;

            // No extension 999 is registered, so the caller gets 404. The failed destination is
            // still recorded in the history.
            IPhoneCall call = alice.Dial("999@127.0.0.1:" + pbx.Port);
            var states = States(call);
            call.Start();
            Assert.Equal(404, Ended(states).StatusCode);
            Assert.Equal(new[] { "999" }, manager.GetRoutingHistory(call.CallID).Select(d => d.ExtensionID));

            // Busy: the dial plan re-routes to 300 once; 300 is busy too, so the caller gets 486.
            manager.DialplanProvider = new OnFailureTo("300");
            call = alice.Dial("200@127.0.0.1:" + pbx.Port);
            states = States(call);
            call.Start();
            // Both phones refuse with 486: first bob, then carol after the re-route.
            Next(bobCalls).Respond(ResponseCodes.BusyHere);
            Next(carolCalls).Respond(ResponseCodes.BusyHere);
            Assert.Equal(486, Ended(states).StatusCode);
            Assert.Equal(new[] { "200", "300" }, manager.GetRoutingHistory(call.CallID).Select(d => d.ExtensionID));

            // No answer within the ring time: the callee's call is cancelled, the caller gets 480.
            manager.DialplanProvider = null;
            manager.DefaultRingTime = 1;
            call = alice.Dial("200@127.0.0.1:" + pbx.Port);
            states = States(call);
            call.Start();
            // States of bob's ringing call are collected before the ring time runs out, so its
            // Cancelled state can be read below.
            var unanswered = States(Next(bobCalls));
            Assert.Equal(480, Ended(states).StatusCode);
            Assert.Equal(CallState.Cancelled, Ended(unanswered).State);
            Assert.Empty(manager.ActiveSessions);
        }

        /// <summary>
        /// Returns the same extension for every call, so each call is diverted to it instead of
        /// being routed.
        /// </summary>
        private sealed class LicenseFilter : ICallFilter
        {
            private readonly IExtension _extension;
            public LicenseFilter(IExtension extension) { _extension = extension; }
            public IExtension FilterCall(IBaseCall call) => _extension;
        }

        [Fact]
        public void UnlicensedPbxWithACallFilter_DivertsTheCallToTheLicenceExtension()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            bool bobRang = false;
            bob.IncomingCall += (s, e) => bobRang = true;
            // The diverting extension is the license extension built on the configurator, whose
            // call-limit mode is changed below.
            pbx.Composition.CallManagerExtensions.CallFilter = new LicenseFilter(new LicenseExtension(pbx.Composition.Configurator));

            IPhoneCall call = alice.Dial("200@127.0.0.1:" + pbx.Port);
            var states = States(call);
            var heard = new BlockingCollection<byte[]>();
            // Received frames are collected from before Start, so the notice's first frames are
            // not missed.
            call.MediaDataReceived += (s, e) => heard.Add(e.Item.Data);
            call.Start();
            WaitFor(states, CallState.InCall);
            // The notice is a tone: some of what is heard is not silence.
            Assert.Contains(Next(heard).Concat(Next(heard)).Concat(Next(heard)), b => b != 0 && b != 0xFF);
            // The notice call then ends by itself as Completed, without bob ringing and without
            // leaving a session.
            Assert.Equal(CallState.Completed, Ended(states).State);
            Assert.False(bobRang);
            Assert.Empty(pbx.Composition.CallManager.ActiveSessions);

            // In the reject mode the caller is refused.
            pbx.Composition.Configurator.MaxCallLimitMode = CallLimitMode.RejectCall;
            call = alice.Dial("200@127.0.0.1:" + pbx.Port);
            states = States(call);
            call.Start();
            Assert.Equal(486, Ended(states).StatusCode);
            Assert.False(bobRang);
        }

        [Fact]
        public void SIPCallLeg_ReferTimeoutFailsItsTransfer_InviteTimeoutEndsItAndTheSessionHangsUpTheOtherLeg()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            var call = Connect(pbx, alice, bob, "200");
            // The session's callee leg is the PBX's SIPCall toward bob, so its transaction errors
            // can be raised directly.
            var leg = Assert.IsType<SIPCall>(call.Session.Callee);
            var transfer = new BlockingCollection<TransferState>();
            leg.Transfer.TransferStateChanged += (s, e) => transfer.Add(e.State);

            // A transaction error on a REFER only fails the pending transfer. The call leg stays
            // InCall.
            leg.OnTransactionError(leg.BasicInfo.Dialog.CreateRequest(MethodType.Extension, "REFER"));
            Assert.Equal(TransferState.Failed, Next(transfer));
            Assert.Equal(CallState.InCall, leg.CallState);

            // An INVITE transaction error puts the leg in Error with RequestTimedOut. The session
            // then hangs up the caller's leg, which ends as Completed.
            leg.OnTransactionError(leg.BasicInfo.Dialog.CreateRequest(MethodType.Invite));
            Assert.Equal(CallState.Error, leg.CallState);
            Assert.Equal(CallError.RequestTimedOut, leg.CallStateManager.CallError);
            WaitFor(call.CallerStates, CallState.Completed);
        }

        /// <summary>A call from the line to the extension through the PBX, answered.</summary>
        internal static (IPhoneCall Caller, IPhoneCall Callee, CallSession Session, BlockingCollection<CallStateChangedArgs> CallerStates, BlockingCollection<CallStateChangedArgs> CalleeStates)
            Connect(Pbx pbx, AbstractPhoneLine from, AbstractPhoneLine to, string extension)
        {
            var incoming = new BlockingCollection<IPhoneCall>();
            var created = new BlockingCollection<ISession>();
            EventHandler<IncomingCallEventArgs> onCall = (s, e) => incoming.Add(e.Item);
            EventHandler<VoIPEventArgs<ISession>> onSession = (s, e) => created.Add(e.Item);
            to.IncomingCall += onCall;
            pbx.Composition.CallManager.SessionCreated += onSession;
            IPhoneCall caller = from.Dial(extension + "@127.0.0.1:" + pbx.Port);
            var callerStates = States(caller);
            caller.Start();
            IPhoneCall callee = Next(incoming);
            var session = (CallSession)Next(created);
            to.IncomingCall -= onCall;
            pbx.Composition.CallManager.SessionCreated -= onSession;
            var calleeStates = States(callee);
            callee.Answer();
            WaitFor(callerStates, CallState.InCall);
            WaitFor(calleeStates, CallState.InCall);
            return (caller, callee, session, callerStates, calleeStates);
        }

        /// <summary>
        /// Gives the same answer for attended and blind transfers. Allow can be flipped between
        /// phases of one test.
        /// </summary>
        internal sealed class TransferFilter : ITransferFilter
        {
            public bool Allow { get; set; }
            public bool IsAttendedTransferAllowed(CallSession session, SessionAttendedTransferEventArgs e) => Allow;
            public bool IsBlindTransferAllowed(CallSession session, SessionBlindTransferEventArgs e) => Allow;
        }

        [Fact]
        public void InASession_DtmfAsInfo_Hold_Forward302_BlindAndAttendedTransferByTheFilter()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            AbstractPhoneLine carol = pbx.Line("300");
            var filter = new TransferFilter();
            pbx.Composition.CallManagerExtensions.TransferFilter = filter;
            var call = Connect(pbx, alice, bob, "200");

            // DTMF from the caller reaches the callee as SIP INFO.
            var keys = new BlockingCollection<DtmfNamedEvents>();
            call.Callee.DtmfReceived += (s, e) => keys.Add(e.Item);
            // The session sends the key on the caller's behalf, and it reaches the callee's phone
            // as DTMF 5.
            Assert.True(call.Session.SendDTMF(5, CallParty.Caller));
            Assert.Equal(DtmfNamedEvents.Dtmf5, Next(keys));

            // On hold the relay passes nothing; after unhold it does again.
            var heard = new BlockingCollection<byte[]>();
            call.Callee.MediaDataReceived += (s, e) => heard.Add(e.Item.Data);
            Assert.True(call.Session.Hold());
            WaitFor(call.CallerStates, CallState.RemoteHeld);
            // While held, a frame from the caller does not reach the callee within 300 ms.
            call.Caller.SendMediaData(new AudioData(new AudioFormat(), new byte[320]));
            Assert.False(heard.TryTake(out _, 300));
            Assert.True(call.Session.Unhold());
            // Unhold is complete only when both session legs are back in InCall, polled for up to
            // 5000 ms.
            Assert.True(SpinWait.SpinUntil(() => call.Session.Caller.CallState == CallState.InCall && call.Session.Callee.CallState == CallState.InCall, 5000));
            CallJobTests.AssertAudioFlows(call.Caller, call.Callee, 440);

            // A blind transfer the filter refuses leaves the call; an allowed one moves the caller
            // to 300 and hangs up the transferor.
            var carolCalls = new BlockingCollection<IPhoneCall>();
            carol.IncomingCall += (s, e) => carolCalls.Add(e.Item);
            // BlindTransfer returns true even though the filter refuses it. Refusal shows only as
            // carol not ringing and the callee staying InCall.
            Assert.True(call.Session.BlindTransfer(CallParty.Callee, "300"));
            Assert.False(carolCalls.TryTake(out _, 300));
            Assert.Equal(CallState.InCall, call.Callee.CallState);
            filter.Allow = true;
            // A fresh call is used once transfers are allowed. The first call stays up and is hung
            // up further down.
            var blind = Connect(pbx, alice, bob, "200");
            Assert.True(blind.Session.BlindTransfer(CallParty.Callee, "300"));
            IPhoneCall carolCall = Next(carolCalls);
            var carolStates = States(carolCall);
            carolCall.Answer();
            WaitFor(carolStates, CallState.InCall);
            WaitFor(blind.CalleeStates, CallState.Completed);
            // After carol answers, the transferor's call is Completed and the session ends in
            // TransferCompleted.
            Assert.True(SpinWait.SpinUntil(() => blind.Session.SessionState == SessionState.TransferCompleted, 5000));
            CallJobTests.AssertAudioFlows(blind.Caller, carolCall, 1000);
            blind.Caller.HangUp();
            WaitFor(carolStates, CallState.Completed);
            call.Caller.HangUp();
            WaitFor(call.CalleeStates, CallState.Completed);

            // Attended: alice talks to bob and to carol; bob is joined to carol, alice leaves both.
            var first = Connect(pbx, alice, bob, "200");
            // Alice is the caller in both sessions. Joining them by the second session's ID ends
            // both of alice's calls and connects bob with carol.
            var second = Connect(pbx, alice, carol, "300");
            Assert.True(first.Session.AttendedTransfer(second.Session.SessionID));
            WaitFor(first.CallerStates, CallState.Completed);
            WaitFor(second.CallerStates, CallState.Completed);
            CallJobTests.AssertAudioFlows(first.Callee, second.Callee, 440);
            first.Callee.HangUp();
            WaitFor(second.CalleeStates, CallState.Completed);

            // Forward while ringing: the caller gets 302.
            var bobCalls = new BlockingCollection<IPhoneCall>();
            var created = new BlockingCollection<ISession>();
            // These handlers are attached only now, so bobCalls and created hold just the
            // forwarded call and its session.
            bob.IncomingCall += (s, e) => bobCalls.Add(e.Item);
            pbx.Composition.CallManager.SessionCreated += (s, e) => created.Add(e.Item);
            IPhoneCall forwarded = alice.Dial("200@127.0.0.1:" + pbx.Port);
            var forwardedStates = States(forwarded);
            forwarded.Start();
            var ringing = States(Next(bobCalls));
            WaitFor(forwardedStates, CallState.Ringing);
            // Forwarding the ringing session to 300 gives the caller 302 and cancels the call
            // still ringing at bob.
            Assert.True(((CallSession)Next(created)).Forward("300"));
            Assert.Equal(302, Ended(forwardedStates).StatusCode);
            Assert.Equal(CallState.Cancelled, Ended(ringing).State);
        }
    }
}
