/*
 * Checks that what a phone asks for during a call through the PBX reaches the other party and the
 * session. This covers blind and attended transfer by REFER, gated by a TransferFilter, and hold
 * and unhold by re-INVITE, whether started by a phone or by the session. It also checks where
 * media goes under ForceP2P, after SwitchSubsession and under ForceRelay, watched through the
 * session leg's PartyMediaReceived event. Every call is set up with Connect on a fresh Pbx and
 * followed through the state collections Connect returns. Phases inside one test reuse the same
 * lines, so each phase waits for the previous call to end before the next begins.
 */
using System.Collections.Concurrent;
using Ozeki.Media;
using Ozeki.VoIP;
using Xunit;
using static Ozeki.Tests.VoIP.CallJobTests;
using static Ozeki.Tests.VoIP.PbxJobTests;
using static Ozeki.Tests.VoIP.PhoneLineJobTests;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// What the phones ask in a call through the PBX (transfer by REFER, hold by re-INVITE) reaches
    /// the other party and the session; the session's mode decides where the media goes.
    /// </summary>
    public class PBXPhoneRequestTests
    {
        [Fact]
        public void PhoneTransfersByRefer_BlindAndAttended_ThroughTheTransferFilter()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            AbstractPhoneLine carol = pbx.Line("300");
            // Allow starts false, so the first transfer attempt below is refused.
            var filter = new TransferFilter();
            pbx.Composition.CallManagerExtensions.TransferFilter = filter;
            var carolCalls = new BlockingCollection<IPhoneCall>();
            carol.IncomingCall += (s, e) => carolCalls.Add(e.Item);

            // Refused by the filter: the REFER is declined and nobody else rings.
            var call = Connect(pbx, alice, bob, "200");
            var transfer = new BlockingCollection<TransferState>();
            // The handler is attached before the REFER, so the callee's first reported transfer
            // state is the refusal.
            call.Callee.TransferStateChanged += (s, e) => transfer.Add(e.Item);
            call.Callee.BlindTransfer("300");
            Assert.Equal(TransferState.Rejected, Next(transfer));
            // Nobody rings within 300 ms, which shows the refused REFER started no new call.
            Assert.False(carolCalls.TryTake(out _, 300));

            // Allowed: 300 rings (not the transferring phone), and 100 talks to 300.
            filter.Allow = true;
            // The first call is still up after the refusal, so the same callee can ask again.
            call.Callee.BlindTransfer("300");
            IPhoneCall carolCall = Next(carolCalls);
            var carolStates = States(carolCall);
            carolCall.Answer();
            WaitFor(carolStates, CallState.InCall);
            // The transferring phone's call ends as Completed only after 300 has answered and
            // taken its place.
            WaitFor(call.CalleeStates, CallState.Completed);
            AssertAudioFlows(call.Caller, carolCall, 440);
            // Carol's hang-up ends alice's call, showing that 100 and 300 were joined into one
            // session.
            carolCall.HangUp();
            WaitFor(call.CallerStates, CallState.Completed);

            // Attended: 200 talks to 100 and to 300, then joins them by REFER with Replaces.
            var first = Connect(pbx, alice, bob, "200");
            // Bob is the callee of the first call and the caller of the second, so he holds both
            // calls he is about to join.
            var second = Connect(pbx, bob, carol, "300");
            // Bob passes his own call to carol as the call to replace. Both of his calls then end,
            // as checked next.
            first.Callee.AttendedTransfer((ICall)second.Caller);
            WaitFor(first.CalleeStates, CallState.Completed);
            WaitFor(second.CallerStates, CallState.Completed);
            // Alice, the first call's caller, now talks to carol, the second call's callee.
            AssertAudioFlows(first.Caller, second.Callee, 1000);
            first.Caller.HangUp();
            WaitFor(second.CalleeStates, CallState.Completed);
        }

        [Fact]
        public void PhoneHoldReachesTheOtherPhoneAndTheSession_SessionHoldTellsThePhones()
        {
            // P2P mode leaves media between the phones, so only signalling passes through the PBX
            // here.
            using var pbx = new Pbx(SessionMode.ForceP2P);
            var call = Connect(pbx, pbx.Line("100"), pbx.Line("200"), "200");

            // A phone's hold reaches the other phone as RemoteHeld and the session as CallerHeld.
            // SpinUntil polls the session state for up to 5000 ms, because it changes on PBX
            // threads.
            call.Caller.Hold();
            WaitFor(call.CalleeStates, CallState.RemoteHeld);
            Assert.True(SpinWait.SpinUntil(() => call.Session.SessionState == SessionState.CallerHeld, 5000));
            call.Caller.Unhold();
            WaitFor(call.CalleeStates, CallState.InCall);
            Assert.True(SpinWait.SpinUntil(() => call.Session.SessionState == SessionState.InCall, 5000));

            // A hold started by the session puts both phones on remote hold. Unhold brings both
            // back to InCall.
            Assert.True(call.Session.Hold());
            WaitFor(call.CallerStates, CallState.RemoteHeld);
            WaitFor(call.CalleeStates, CallState.RemoteHeld);
            Assert.True(call.Session.Unhold());
            WaitFor(call.CallerStates, CallState.InCall);
            WaitFor(call.CalleeStates, CallState.InCall);
            AssertAudioFlows(call.Caller, call.Callee, 440);
        }

        [Fact]
        public void ForceP2P_MediaGoesBetweenThePhones_SwitchSubsessionAndForceRelayPutItOnThePbx()
        {
            using var pbx = new Pbx(SessionMode.ForceP2P);
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            var call = Connect(pbx, alice, bob, "200");
            // The session's caller leg reports media the PBX receives from the caller. Under
            // ForceP2P it should stay empty.
            var relayed = new BlockingCollection<MediaData>();
            ((IRelayLeg)call.Session.Caller).PartyMediaReceived += (s, e) => relayed.Add(e.Item);

            AssertAudioFlows(call.Caller, call.Callee, 440);
            AssertAudioFlows(call.Callee, call.Caller, 1000);
            Assert.Empty(relayed);

            // Moved onto the PBX by re-INVITE: once the caller's media comes to the PBX, the relay carries it.
            call.Session.SwitchSubsession();
            // Each poll sends one 320-byte frame and waits up to 100 ms for it to reach the relay.
            // Polling continues for at most 5000 ms, until the caller's media arrives at the PBX.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                call.Caller.SendMediaData(new AudioData(new AudioFormat(), new byte[320]));
                return relayed.TryTake(out _, 100);
            }, 5000));
            Thread.Sleep(200);
            AssertAudioFlows(call.Caller, call.Callee, 440);
            call.Caller.HangUp();
            WaitFor(call.CalleeStates, CallState.Completed);

            // The new session mode is set on the call manager and takes effect for the call set up
            // next.
            pbx.Composition.CallManager.SessionMode = SessionMode.ForceRelay;
            call = Connect(pbx, alice, bob, "200");
            relayed = new BlockingCollection<MediaData>();
            ((IRelayLeg)call.Session.Caller).PartyMediaReceived += (s, e) => relayed.Add(e.Item);
            AssertAudioFlows(call.Caller, call.Callee, 440);
            // Under ForceRelay the audio that flowed end to end also passed through the PBX's
            // caller leg.
            Assert.NotEmpty(relayed);
        }

        [Fact]
        public void AllowedBlindTransferToAnUnknownExtension_SessionReturnsToInCall()
        {
            using var pbx = new Pbx();
            // The filter allows transfers, so the session's refusal path is not what returns the
            // call to InCall.
            pbx.Composition.CallManagerExtensions.TransferFilter = new TransferFilter { Allow = true };
            var call = Connect(pbx, pbx.Line("100"), pbx.Line("200"), "200");

            // True is returned even though 999 is no extension. After that route fails, the
            // session goes back to InCall and the callee keeps its call.
            Assert.True(call.Session.BlindTransfer(CallParty.Callee, "999"));
            Assert.True(SpinWait.SpinUntil(() => call.Session.SessionState == SessionState.InCall, 5000));
            Assert.Equal(CallState.InCall, call.Callee.CallState);
        }
    }
}
