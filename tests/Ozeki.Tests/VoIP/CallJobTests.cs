/*
 * Holds shared call helpers and the tests for calls between lines of one composition: dial and
 * answer, audio, refusal, cancel, DTMF, INFO, MESSAGE, hold and transfer. States puts a call's
 * state changes in a queue that WaitFor reads. Connect uses both to dial, answer and wait until
 * both sides are in call. AssertAudioFlows sends a tone one way and compares the decoded result.
 * Other test classes import these helpers with using static. Several scenarios run first between
 * lines addressed by IP and port, then between lines registered on a Kamailio.
 */
using System.Collections.Concurrent;
using Ozeki.Media;
using Ozeki.Tests.Camera;
using Ozeki.VoIP;
using Xunit;
using static Ozeki.Tests.VoIP.PhoneLineJobTests;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// Calls between phone lines of the composition: dial, answer, audio and hang-up; refusal and
    /// cancel; DTMF, INFO and MESSAGE; hold; transfers.
    /// </summary>
    public class CallJobTests
    {
        /// <summary>The call's states, in order.</summary>
        internal static BlockingCollection<CallStateChangedArgs> States(IPhoneCall call)
        {
            // A BlockingCollection lets the test block until the next state arrives. It must be
            // created before Start so no state is lost.
            var states = new BlockingCollection<CallStateChangedArgs>();
            call.CallStateChanged += (s, e) => states.Add(e);
            return states;
        }

        /// <summary>Waits for the state (states before it are passed over).</summary>
        internal static CallStateChangedArgs WaitFor(BlockingCollection<CallStateChangedArgs> states, CallState state)
        {
            // Passing over other states allows steps that come before the wanted one, such as
            // Ringing before InCall.
            CallStateChangedArgs args;
            do
            {
                // Each take waits up to 5 s, and every new state starts that wait again.
                Assert.True(states.TryTake(out args, TimeSpan.FromSeconds(5)), "The call did not reach " + state + ".");
            }
            while (args.State != state && !args.State.IsCallEnded());
            Assert.Equal(state, args.State);
            return args;
        }

        /// <summary>A call from one line to the other, answered; both sides in call.</summary>
        internal static (IPhoneCall Caller, IPhoneCall Callee, BlockingCollection<CallStateChangedArgs> CallerStates, BlockingCollection<CallStateChangedArgs> CalleeStates)
            Connect(AbstractPhoneLine from, AbstractPhoneLine to, string target)
        {
            var incoming = new BlockingCollection<IPhoneCall>();
            // The handler is attached before Dial so the incoming call cannot come before anyone
            // listens.
            EventHandler<IncomingCallEventArgs> handler = (s, e) => incoming.Add(e.Item);
            to.IncomingCall += handler;
            IPhoneCall caller = from.Dial(target);
            var callerStates = States(caller);
            caller.Start();
            IPhoneCall callee = Next(incoming);
            // Detaching after the first call keeps later calls on the line out of this queue.
            to.IncomingCall -= handler;
            var calleeStates = States(callee);
            // The callee call is already Ringing when the line hands it out.
            Assert.Equal(CallState.Ringing, callee.CallState);
            WaitFor(callerStates, CallState.Ringing);
            callee.Answer();
            // The caller reaches InCall on a 200 response.
            Assert.Equal(200, WaitFor(callerStates, CallState.InCall).StatusCode);
            WaitFor(calleeStates, CallState.InCall);
            return (caller, callee, callerStates, calleeStates);
        }

        /// <summary>Sends 40 ms of a tone into one call; the other call gives it out decoded.</summary>
        internal static void AssertAudioFlows(IPhoneCall from, IPhoneCall to, double frequency)
        {
            var frames = new BlockingCollection<byte[]>();
            EventHandler<VoIPEventArgs<MediaData>> handler = (s, e) => frames.Add(e.Item.Data);
            to.MediaDataReceived += handler;
            // 40 ms at 8000 Hz is 320 samples.
            byte[] tone = Samples.Tone(8000, frequency, 0.04);
            from.SendMediaData(new AudioData(new AudioFormat(), tone));
            var codec = new CodecG711uLaw();
            // The call carries μ-law audio, so what arrives equals the tone after one encode and
            // decode, not the tone itself.
            byte[] expected = codec.Decode(codec.Encode(tone));
            var received = new List<byte>();
            // Frames may split the audio in any way, so bytes are gathered until the length is
            // reached; any extra bytes make the comparison below fail.
            while (received.Count < expected.Length)
            {
                received.AddRange(Next(frames));
            }
            // Detached so later sends on the call do not fill this queue.
            to.MediaDataReceived -= handler;
            Assert.Equal(expected, received.ToArray());
        }

        private static void DialAnswerTalkAndHangUp(AbstractPhoneLine alice, AbstractPhoneLine bob, string target)
        {
            var call = Connect(alice, bob, target);
            var reports = new BlockingCollection<int>();
            ((PhoneCall)call.Callee).Channel.TransportLayer.ControlPacketReceived += (s, e) => reports.Add(e.RTCPPacket.Bytes.Length);

            // Different frequencies in each direction, so audio sent back the wrong way would not
            // pass.
            AssertAudioFlows(call.Caller, call.Callee, 440);
            AssertAudioFlows(call.Callee, call.Caller, 1000);
            // Some RTCP report must reach the callee within 5 s while the call is up.
            Assert.True(reports.TryTake(out _, 5000), "No RTCP report came.");
            Assert.Contains(call.Caller, alice.PhoneCalls);

            call.Caller.HangUp();
            WaitFor(call.CallerStates, CallState.Completed);
            WaitFor(call.CalleeStates, CallState.Completed);
            // After the call ends its media channel is released.
            Assert.Null(((PhoneCall)call.Callee).Channel);
            Assert.DoesNotContain(call.Caller, alice.PhoneCalls);
        }

        [Fact]
        public void Dial_RingsAnswers_AudioBothWays_HangUpEndsBoth()
        {
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out _);
                AbstractPhoneLine bob = DirectLine(composition, out int bobPort);
                DialAnswerTalkAndHangUp(alice, bob, "bob@127.0.0.1:" + bobPort);

                // The `using` disposes the registrar when the try block ends, before the
                // composition is closed.
                using var kamailio = new Kamailio();
                AbstractPhoneLine registeredAlice = Registered(composition, "alice", kamailio.Port);
                AbstractPhoneLine registeredBob = Registered(composition, "bob", kamailio.Port);
                // The target is only the user name, which the registrar resolves.
                DialAnswerTalkAndHangUp(registeredAlice, registeredBob, "bob");
            }
            finally
            {
                composition.Close();
            }
        }

        private static void RefuseBusyAndCancel(AbstractPhoneLine alice, AbstractPhoneLine bob, string target)
        {
            var incoming = new BlockingCollection<IPhoneCall>();
            EventHandler<IncomingCallEventArgs> handler = (s, e) => incoming.Add(e.Item);
            // One handler collects both incoming calls of this scenario.
            bob.IncomingCall += handler;

            IPhoneCall refused = alice.Dial(target);
            var refusedStates = States(refused);
            refused.Start();
            IPhoneCall busy = Next(incoming);
            WaitFor(refusedStates, CallState.Ringing);
            // The callee refuses with 486 (Busy Here), and both sides end in Busy.
            Assert.True(busy.Respond(ResponseCodes.BusyHere));
            Assert.Equal(486, WaitFor(refusedStates, CallState.Busy).StatusCode);
            Assert.Equal(CallState.Busy, busy.CallState);

            IPhoneCall cancelled = alice.Dial(target);
            var cancelledStates = States(cancelled);
            cancelled.Start();
            IPhoneCall ringing = Next(incoming);
            var ringingStates = States(ringing);
            WaitFor(cancelledStates, CallState.Ringing);
            // Hanging up before an answer cancels the call, and the caller gets 487 (Request
            // Terminated).
            cancelled.HangUp();
            Assert.Equal(487, WaitFor(cancelledStates, CallState.Cancelled).StatusCode);
            WaitFor(ringingStates, CallState.Cancelled);
            // Ended calls leave both lines' call lists.
            Assert.Empty(alice.PhoneCalls);
            Assert.Empty(bob.PhoneCalls);
            bob.IncomingCall -= handler;
        }

        [Fact]
        public void BusyRefusalAndCancelBeforeAnswer_EndTheCallersCall()
        {
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out _);
                AbstractPhoneLine bob = DirectLine(composition, out int bobPort);
                RefuseBusyAndCancel(alice, bob, "bob@127.0.0.1:" + bobPort);

                using var kamailio = new Kamailio();
                AbstractPhoneLine registeredAlice = Registered(composition, "alice", kamailio.Port);
                AbstractPhoneLine registeredBob = Registered(composition, "bob", kamailio.Port);
                RefuseBusyAndCancel(registeredAlice, registeredBob, "bob");
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void DtmfInfoAndMessagesInACall_ArriveWithTheirContent()
        {
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out _);
                AbstractPhoneLine bob = DirectLine(composition, out int bobPort);
                var call = Connect(alice, bob, "bob@127.0.0.1:" + bobPort);
                var keys = new BlockingCollection<DtmfNamedEvents>();
                call.Callee.DtmfReceived += (s, e) => keys.Add(e.Item);

                // An RFC 2833 key is only started here; StopDTMFSignal must return a value above
                // zero.
                Assert.True(call.Caller.StartDTMFSignal(DtmfNamedEvents.Dtmf5, DtmfSignalingMode.RFC2833));
                Assert.True(call.Caller.StopDTMFSignal(DtmfNamedEvents.Dtmf5) > 0);
                Assert.Equal(DtmfNamedEvents.Dtmf5, Next(keys));
                // A SIP INFO key arrives with no stop call.
                Assert.True(call.Caller.StartDTMFSignal(DtmfNamedEvents.DtmfHashMark, DtmfSignalingMode.SIPINFO));
                Assert.Equal(DtmfNamedEvents.DtmfHashMark, Next(keys));

                var infos = new BlockingCollection<InfoData>();
                var infoAnswers = new BlockingCollection<SIPInfoResponse>();
                call.Callee.InfoDataReceived += (s, e) => infos.Add(e.Item);
                call.Caller.InfoResponseReceived += (s, e) => infoAnswers.Add(e);
                // The INFO body and its subtype come through as sent, and the caller gets a 200.
                Assert.True(call.Caller.SendInfo(new InfoData("application", "x-note", "page 2")));
                InfoData info = Next(infos);
                Assert.Equal("page 2", info.Content);
                Assert.Equal("x-note", info.Subtype);
                Assert.Equal(200, Next(infoAnswers).StatusCode);

                var messages = new BlockingCollection<InstantMessage>();
                var messageAnswers = new BlockingCollection<SIPInstantMessageResult>();
                call.Caller.InstantMessageReceived += (s, e) => messages.Add(e);
                call.Callee.InstantMessageResponseReceived += (s, e) => messageAnswers.Add(e);
                // The message goes from callee to caller, the other way from the INFO.
                Assert.True(call.Callee.SendInstantMessage("Hello in the call"));
                Assert.Equal("Hello in the call", Next(messages).Content);
                Assert.Equal(200, Next(messageAnswers).StatusCode);
                call.Caller.HangUp();
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void HoldAndUnhold_ChangeBothStatesAndTheMediaDirection()
        {
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out _);
                AbstractPhoneLine bob = DirectLine(composition, out int bobPort);
                var call = Connect(alice, bob, "bob@127.0.0.1:" + bobPort);

                // The holding side sends only and the held side receives only, so audio can still
                // go from caller to callee.
                call.Caller.Hold();
                WaitFor(call.CallerStates, CallState.LocalHeld);
                WaitFor(call.CalleeStates, CallState.RemoteHeld);
                Assert.Equal(MediaDirection.SendOnly, call.Caller.MediaDirection);
                Assert.Equal(MediaDirection.RecvOnly, call.Callee.MediaDirection);
                AssertAudioFlows(call.Caller, call.Callee, 440);

                // After unhold both are SendRecv again, so audio also flows from callee to caller,
                // which hold did not allow.
                call.Caller.Unhold();
                WaitFor(call.CallerStates, CallState.InCall);
                WaitFor(call.CalleeStates, CallState.InCall);
                Assert.Equal(MediaDirection.SendRecv, call.Callee.MediaDirection);
                AssertAudioFlows(call.Callee, call.Caller, 1000);
                call.Callee.HangUp();
                WaitFor(call.CallerStates, CallState.Completed);
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void BlindAndAttendedTransfer_MoveTheCallToTheTarget()
        {
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out int alicePort);
                AbstractPhoneLine bob = DirectLine(composition, out int bobPort);
                AbstractPhoneLine carol = DirectLine(composition, out int carolPort);
                var carolCalls = new BlockingCollection<IPhoneCall>();
                // Collects every call Carol receives, including the one Connect sets up later.
                carol.IncomingCall += (s, e) => carolCalls.Add(e.Item);

                // Blind: Alice sends Bob on to Carol and leaves.
                var first = Connect(alice, bob, "bob@127.0.0.1:" + bobPort);
                var transfer = new BlockingCollection<TransferState>();
                first.Caller.TransferStateChanged += (s, e) => transfer.Add(e.Item);
                // Carol's incoming call after this is the transferred one; her answer ends Alice's
                // and Bob's first call.
                first.Caller.BlindTransfer("carol@127.0.0.1:" + carolPort);
                IPhoneCall atCarol = Next(carolCalls);
                var atCarolStates = States(atCarol);
                atCarol.Answer();
                WaitFor(atCarolStates, CallState.InCall);
                WaitFor(first.CallerStates, CallState.Completed);
                WaitFor(first.CalleeStates, CallState.Completed);
                // Accepted comes on the way, and Completed is the last transfer state.
                Assert.Contains(TransferState.Accepted, transfer.ToArray());
                Assert.Equal(TransferState.Completed, transfer.ToArray().Last());
                atCarol.HangUp();

                // Attended: Alice talks to Bob and to Carol, then joins them.
                var toBob = Connect(alice, bob, "bob@127.0.0.1:" + bobPort);
                var toCarol = Connect(alice, carol, "carol@127.0.0.1:" + carolPort);
                var attended = new BlockingCollection<TransferState>();
                toBob.Caller.TransferStateChanged += (s, e) => attended.Add(e.Item);
                // Joins Bob and Carol; each of Alice's two calls then ends.
                toBob.Caller.AttendedTransfer((ICall)toCarol.Caller);
                WaitFor(toCarol.CallerStates, CallState.Completed);
                WaitFor(toBob.CallerStates, CallState.Completed);
                WaitFor(toBob.CalleeStates, CallState.Completed);
                Assert.Contains(TransferState.Completed, attended.ToArray());
                // Bob's one remaining call is the one joined to Carol; its audio must reach
                // Carol's side.
                IPhoneCall joined = Assert.Single(bob.PhoneCalls);
                Assert.Equal(CallState.InCall, joined.CallState);
                IPhoneCall carolSide = Assert.Single(carol.PhoneCalls);
                Assert.Equal(CallState.InCall, carolSide.CallState);
                AssertAudioFlows(joined, carolSide, 440);
            }
            finally
            {
                composition.Close();
            }
        }
    }
}
