/*
 * Checks how calls end when their address goes away or no codec fits, and how DTMF keys are sent.
 * The helpers come in through using static: Compose, DirectLine, States, WaitFor, Connect, Next
 * and the raw SIP helpers Receive, Send and Answer. Two tests act as the far side by hand over a
 * UdpClient. They read alice's INVITE, answer 200 OK with a chosen SDP, and watch what alice sends
 * next. Every composition is closed in a finally block.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.Tests.Network;
using Ozeki.VoIP;
using Xunit;
using static Ozeki.Tests.VoIP.CallJobTests;
using static Ozeki.Tests.VoIP.CallRuleTests;
using static Ozeki.Tests.VoIP.PhoneLineJobTests;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// A removed local address ends the SIP calls on it; an answer with no usable codec ends the
    /// call as not acceptable; RFC 2833 keys go out under the other side's payload type; in-band
    /// DTMF is the key's tone in the audio.
    /// </summary>
    public class CallEndAndDtmfTests
    {
        [Fact]
        public void ARemovedLocalAddress_EndsThePbxLegsOnIt_WithAConnectionError()
        {
            using var pbx = new PbxJobTests.Pbx();
            PbxJobTests.Connect(pbx, pbx.Line("100"), pbx.Line("200"), "200");
            // The PBX's call from 100 is in the call once 100's ACK has come.
            Assert.True(SpinWait.SpinUntil(() => pbx.Composition.Line.PhoneCalls.All(c => c.CallState == CallState.InCall), 5000));

            var calls = pbx.Composition.SoftPhone.Container.Resolve<SIPCallContainer>();
            // The PBX's softphone holds two SIP calls, one for each leg.
            SIPCall[] legs = calls.ActiveCalls.Values.Cast<SIPCall>().ToArray();
            Assert.Equal(2, legs.Length);
            var handler = pbx.Composition.SoftPhone.Container.Resolve<NetworkChangeHandler>();
            typeof(NetworkChangeHandler).GetMethod("OnNetworkAddressChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(handler, new object[] { new string[0], new[] { "127.0.0.1" } });

            // Each leg ends in Error with ConnectionError, and both the call container and the
            // line's call list are emptied.
            Assert.All(legs, leg => Assert.Equal(CallState.Error, leg.CallState));
            Assert.All(legs, leg => Assert.Equal(CallError.ConnectionError, leg.CallStateManager.CallError));
            Assert.Empty(calls.ActiveCalls);
            Assert.Empty(pbx.Composition.Line.PhoneCalls);
        }

        [Fact]
        public void AnAnswerWithNoUsableCodec_IsAckedAndEndedByBye_TheCallEndsIn488()
        {
            var composition = Compose();
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, Loopback.FreePort()));
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out int alicePort);
                int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                // Alice calls the raw socket, which plays the far side by hand.
                IPhoneCall call = alice.Dial("peer@127.0.0.1:" + peerPort);
                // Subscribing before Start keeps the first state changes from being missed.
                var states = States(call);
                var seen = new List<CallState>();
                call.CallStateChanged += (s, e) => seen.Add(e.State);
                call.Start();
                string invite = Receive(peer, "INVITE");
                // The answer offers only payload type 18 with no rtpmap line, which alice is
                // expected to find unusable.
                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + Loopback.FreePort() + " RTP/AVP 18\r\n";
                Send(peer, alicePort, Answer(invite, "200 OK", "Contact: <sip:peer@127.0.0.1:" + peerPort + ">\r\nContent-Type: application/sdp\r\n", sdp));

                // A 200 OK to an INVITE must be acknowledged, so ACK comes first and then BYE ends
                // the dialog.
                Assert.StartsWith("ACK ", Receive(peer, "ACK"));
                Assert.StartsWith("BYE ", Receive(peer, "BYE"));
                // The call ends with 488 (Not Acceptable Here).
                Assert.Equal(488, WaitFor(states, CallState.Error).StatusCode);
                // The call never counts as in call, even for a moment.
                Assert.DoesNotContain(CallState.InCall, seen);
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void Rfc2833Events_GoOutWithThePayloadTypeTheOtherSideOffered()
        {
            var composition = Compose();
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, Loopback.FreePort()));
            // A second socket stands for the peer's media port, since the SDP below points audio
            // at it.
            using var rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Loopback.FreePort()));
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out int alicePort);
                int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                IPhoneCall call = alice.Dial("peer@127.0.0.1:" + peerPort);
                var states = States(call);
                call.Start();
                string invite = Receive(peer, "INVITE");
                // PCMU at 0 and telephone-event at 96, a dynamic type, so alice can take 96 only
                // from this answer.
                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio " + ((IPEndPoint)rtp.Client.LocalEndPoint).Port
                    + " RTP/AVP 0 96\r\na=rtpmap:0 PCMU/8000\r\na=rtpmap:96 telephone-event/8000\r\n";
                Send(peer, alicePort, Answer(invite, "200 OK", "Contact: <sip:peer@127.0.0.1:" + peerPort + ">\r\nContent-Type: application/sdp\r\n", sdp));
                WaitFor(states, CallState.InCall);

                Assert.True(((PhoneCall)call).StartDTMFSignal(DtmfNamedEvents.Dtmf5, DtmfSignalingMode.RFC2833));
                // Without a timeout Receive would wait forever; with it a missing packet throws
                // after 5 s.
                rtp.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                byte[] packet;
                do
                {
                    packet = rtp.Receive(ref from);
                }
                while (packet[1] >= 200 && packet[1] <= 204); // the multiplexed RTCP
                // Masking with 0x7F drops the marker bit, so 224 and 96 both read as 96.
                Assert.Equal(96, packet[1] & 0x7F);
            }
            finally
            {
                composition.Close();
            }
        }

        /// <summary>The power of the frequency in 8 kHz samples (Goertzel).</summary>
        private static double Power(short[] samples, double frequency)
        {
            // Goertzel runs s0 = x + c·s1 − s2 with c = 2·cos(2πf/8000); for 770 Hz c ≈ 1.645. The
            // result is the squared size of that frequency's bin. It grows with the number of
            // samples, so only values from the same samples are compared.
            double coefficient = 2 * Math.Cos(2 * Math.PI * frequency / 8000), s1 = 0, s2 = 0;
            foreach (short sample in samples)
            {
                double s0 = sample + coefficient * s1 - s2;
                s2 = s1;
                s1 = s0;
            }
            return s1 * s1 + s2 * s2 - coefficient * s1 * s2;
        }

        [Fact]
        public void InBandDtmf_IsTheKeysTwoFrequencyToneInTheAudio()
        {
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out _);
                AbstractPhoneLine bob = DirectLine(composition, out int bobPort);
                var call = Connect(alice, bob, "bob@127.0.0.1:" + bobPort);
                var frames = new BlockingCollection<byte[]>();
                // The callee's decoded audio, frame by frame.
                call.Callee.MediaDataReceived += (s, e) => frames.Add(e.Item.Data);

                Assert.True(call.Caller.StartDTMFSignal(DtmfNamedEvents.Dtmf5, DtmfSignalingMode.InBand));
                var pcm = new List<byte>();
                // Frames are gathered until at least 1600 bytes have arrived.
                while (pcm.Count < 1600)
                {
                    pcm.AddRange(Next(frames));
                }
                short[] samples = Converters.ToShortArray(pcm.ToArray());
                // Key 5 is 770 Hz plus 1336 Hz; the other DTMF row and column tones give the level
                // that counts as quiet.
                double quiet = new[] { 697, 852, 941, 1209, 1477, 1633 }.Max(f => Power(samples, f));
                // Each of the key's tones must be over 100 times stronger than the strongest other
                // DTMF tone.
                Assert.True(Power(samples, 770) > 100 * quiet, "No 770 Hz tone.");
                Assert.True(Power(samples, 1336) > 100 * quiet, "No 1336 Hz tone.");
                call.Caller.HangUp();
            }
            finally
            {
                composition.Close();
            }
        }
    }
}
