using System.Collections.Concurrent;
using Ozeki.Media;
using Ozeki.Tests.Network;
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
            var states = new BlockingCollection<CallStateChangedArgs>();
            call.CallStateChanged += (s, e) => states.Add(e);
            return states;
        }

        /// <summary>Waits for the state (states before it are passed over).</summary>
        internal static CallStateChangedArgs WaitFor(BlockingCollection<CallStateChangedArgs> states, CallState state)
        {
            CallStateChangedArgs args;
            do
            {
                Assert.True(states.TryTake(out args, TimeSpan.FromSeconds(5)), "The call did not reach " + state + ".");
            }
            while (args.State != state && !args.State.IsCallEnded());
            Assert.Equal(state, args.State);
            return args;
        }

        private static AbstractPhoneLine DirectLine(SoftPhoneComposition composition, out int port)
        {
            port = Loopback.FreePort();
            return composition.PhoneLineFactory.CreateDirectIPPhoneLine(new DirectIPPhoneLineConfig("127.0.0.1", port));
        }

        /// <summary>A call from one line to the other, answered; both sides in call.</summary>
        private static (IPhoneCall Caller, IPhoneCall Callee, BlockingCollection<CallStateChangedArgs> CallerStates, BlockingCollection<CallStateChangedArgs> CalleeStates)
            Connect(AbstractPhoneLine from, AbstractPhoneLine to, string target)
        {
            var incoming = new BlockingCollection<IPhoneCall>();
            EventHandler<IncomingCallEventArgs> handler = (s, e) => incoming.Add(e.Item);
            to.IncomingCall += handler;
            IPhoneCall caller = from.Dial(target);
            var callerStates = States(caller);
            caller.Start();
            IPhoneCall callee = Next(incoming);
            to.IncomingCall -= handler;
            var calleeStates = States(callee);
            Assert.Equal(CallState.Ringing, callee.CallState);
            WaitFor(callerStates, CallState.Ringing);
            callee.Answer();
            Assert.Equal(200, WaitFor(callerStates, CallState.InCall).StatusCode);
            WaitFor(calleeStates, CallState.InCall);
            return (caller, callee, callerStates, calleeStates);
        }

        private static byte[] Tone(int samples, double frequency)
        {
            byte[] pcm = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), (short)(8000 * Math.Sin(2 * Math.PI * frequency * i / 8000.0)));
            }
            return pcm;
        }

        /// <summary>Sends 40 ms of a tone into one call; the other call gives it out decoded.</summary>
        private static void AssertAudioFlows(IPhoneCall from, IPhoneCall to, double frequency)
        {
            var frames = new BlockingCollection<byte[]>();
            EventHandler<VoIPEventArgs<MediaData>> handler = (s, e) => frames.Add(e.Item.Data);
            to.MediaDataReceived += handler;
            byte[] tone = Tone(320, frequency);
            from.SendMediaData(new AudioData(new AudioFormat(), tone));
            var codec = new CodecG711uLaw();
            byte[] expected = codec.Decode(codec.Encode(tone));
            var received = new List<byte>();
            while (received.Count < expected.Length)
            {
                received.AddRange(Next(frames));
            }
            to.MediaDataReceived -= handler;
            Assert.Equal(expected, received.ToArray());
        }

        private static void DialAnswerTalkAndHangUp(AbstractPhoneLine alice, AbstractPhoneLine bob, string target)
        {
            var call = Connect(alice, bob, target);
            var reports = new BlockingCollection<int>();
            ((PhoneCall)call.Callee).Channel.TransportLayer.ControlPacketReceived += (s, e) => reports.Add(e.RTCPPacket.Bytes.Length);

            AssertAudioFlows(call.Caller, call.Callee, 440);
            AssertAudioFlows(call.Callee, call.Caller, 1000);
            Assert.True(reports.TryTake(out _, 5000), "No RTCP report came.");
            Assert.Contains(call.Caller, alice.PhoneCalls);

            call.Caller.HangUp();
            WaitFor(call.CallerStates, CallState.Completed);
            WaitFor(call.CalleeStates, CallState.Completed);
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

                using var kamailio = new Kamailio();
                AbstractPhoneLine registeredAlice = composition.PhoneLineFactory.CreatePhoneLine(Config("alice", "alicepw", kamailio.Port));
                AbstractPhoneLine registeredBob = composition.PhoneLineFactory.CreatePhoneLine(Config("bob", "bobpw", kamailio.Port));
                var aliceStates = PhoneLineJobTests.States(registeredAlice);
                var bobStates = PhoneLineJobTests.States(registeredBob);
                registeredAlice.Register();
                registeredBob.Register();
                Assert.Equal(RegState.RegistrationSucceeded, NextState(aliceStates).State);
                Assert.Equal(RegState.RegistrationSucceeded, NextState(bobStates).State);
                DialAnswerTalkAndHangUp(registeredAlice, registeredBob, "bob");
            }
            finally
            {
                composition.Close();
            }
        }
    }
}
