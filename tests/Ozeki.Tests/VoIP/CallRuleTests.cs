/*
 * Checks the call rules in isolation, then drives whole calls against a raw UDP socket that plays
 * the remote SIP party. The first three tests call CallStateManager, CallOfferAnswer and
 * ApplicationDtmfRelayParser directly. The last two build a phone line with the imported Compose
 * and DirectLine helpers. They then trade hand-written SIP text with the line through Request or
 * Answer, Send and Receive. Each of those tests closes the composition in finally, so a failed
 * assertion does not leave the line's sockets open for the next test.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki.Media;
using Ozeki.Tests.Network;
using Ozeki.VoIP;
using Xunit;
using static Ozeki.Tests.VoIP.CallJobTests;
using static Ozeki.Tests.VoIP.PhoneLineJobTests;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The rules the calls rest on: call states, SDP offer/answer choices, the DTMF relay body,
    /// and the answers to offers and requests a call cannot take.
    /// </summary>
    public class CallRuleTests
    {
        [Fact]
        public void AnEndedCallKeepsItsState_AndFailuresMapToTheirStates()
        {
            // Events are collected into raised, so the final assertion proves that refused state
            // changes raise nothing.
            var manager = new CallStateManager(null);
            var raised = new List<CallState>();
            manager.CallStateChanged += (s, e) => raised.Add(e.State);
            // SetState reports whether the state changed: a repeat of the current state is
            // refused, and once the call is Busy it can no longer become InCall.
            Assert.True(manager.SetState(CallState.Ringing));
            Assert.False(manager.SetState(CallState.Ringing));
            Assert.True(manager.SetState(CallState.Busy, 486));
            Assert.False(manager.SetState(CallState.InCall));
            Assert.Equal(new[] { CallState.Ringing, CallState.Busy }, raised);

            // StateOfFailure maps SIP final status codes: 600 to Busy, 487 to Cancelled, 603 to
            // Rejected, 302 to Forwarded, and any other code here, such as 404, to Error.
            Assert.Equal(CallState.Busy, CallStateManager.StateOfFailure(600));
            Assert.Equal(CallState.Cancelled, CallStateManager.StateOfFailure(487));
            Assert.Equal(CallState.Rejected, CallStateManager.StateOfFailure(603));
            Assert.Equal(CallState.Forwarded, CallStateManager.StateOfFailure(302));
            Assert.Equal(CallState.Error, CallStateManager.StateOfFailure(404));
            // Held states count as in call while Ringing does not, and ringing with early media
            // still counts as call setup.
            Assert.Equal(CallState.InactiveHeld, CallStateManager.StateOfDirection(MediaDirection.Inactive));
            Assert.True(CallState.RemoteHeld.IsInCall());
            Assert.False(CallState.Ringing.IsInCall());
            Assert.True(CallState.RingingWithEarlyMedia.IsInSetupCall());
        }

        [Fact]
        public void OfferAnswer_TakesTheFirstG711Codec_AndAnswersTheDirectionBack()
        {
            // The offer lists payload types 18, 8 and 0 in that order, with 96 mapped to
            // telephone-event and the stream marked sendonly.
            SDPMessage offer = SDPMessage.Parse("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n"
                + "m=audio 4000 RTP/AVP 18 8 0 96\r\na=rtpmap:96 telephone-event/8000\r\na=sendonly\r\n");
            MediaChannelDescription audio = offer.MediaChannels[0];
            // ChooseCodec skips 18 and returns the first G.711 entry in offer order, which is 8
            // (PCMA), even though 0 (PCMU) is also offered.
            Assert.Equal(8, CallOfferAnswer.ChooseCodec(audio.SupportedCodecs).PayloadType);
            Assert.Equal(96, CallOfferAnswer.TelephoneEventPayload(audio.SupportedCodecs));
            MediaDirection offered = CallOfferAnswer.DirectionOf(audio.Attributes);
            Assert.Equal(MediaDirection.SendOnly, offered);
            // An offer with no G.711 payload type yields null, which the INVITE test below turns
            // into a 488.
            Assert.Null(CallOfferAnswer.ChooseCodec(SDPMessage.Parse("v=0\r\nm=audio 4000 RTP/AVP 18\r\n").MediaChannels[0].SupportedCodecs));

            // AnswerDirection takes the offered direction and then the local wish. A sendonly
            // offer is answered recvonly, and recvonly is answered sendonly. When both sides only
            // want to send, the answer is inactive. A sendrecv offer is narrowed to what the local
            // side allows, and inactive stays inactive.
            Assert.Equal(MediaDirection.RecvOnly, CallOfferAnswer.AnswerDirection(MediaDirection.SendOnly, MediaDirection.SendRecv));
            Assert.Equal(MediaDirection.SendOnly, CallOfferAnswer.AnswerDirection(MediaDirection.RecvOnly, MediaDirection.SendRecv));
            Assert.Equal(MediaDirection.Inactive, CallOfferAnswer.AnswerDirection(MediaDirection.SendOnly, MediaDirection.SendOnly));
            Assert.Equal(MediaDirection.SendOnly, CallOfferAnswer.AnswerDirection(MediaDirection.SendRecv, MediaDirection.SendOnly));
            Assert.Equal(MediaDirection.Inactive, CallOfferAnswer.AnswerDirection(MediaDirection.Inactive, MediaDirection.SendRecv));

            // The generated description is parsed back, so the check covers the SDP text itself:
            // the codec list comes first in the m= line, followed by the event payload 101.
            SDPMessage local = SDPMessage.Parse(CallOfferAnswer.CreateDescription("127.0.0.1", 5000, 2, new[] { 0 }, 101, MediaDirection.RecvOnly));
            Assert.Equal(new[] { "0", "101" }, local.Media[0].Formats);
            Assert.Equal(MediaDirection.RecvOnly, CallOfferAnswer.DirectionOf(local.MediaChannels[0].Attributes));
            Assert.Equal("127.0.0.1", local.MediaChannels[0].ConnectionAddress);
        }

        [Fact]
        public void DtmfRelayBody_NamesTheKey()
        {
            // Signal 11 is written as "#", and each line ends in CRLF.
            Assert.Equal("Signal=#\r\nDuration=160\r\n", ApplicationDtmfRelayParser.Serialize(new DtmfSignal(11, 160)));
            // Parsing accepts a space after "=", lower-case keys, LF line ends and a missing
            // Duration, and it reads "*" as signal 10. A body without Signal gives null.
            Assert.Equal(10, ApplicationDtmfRelayParser.Parse("Signal= *\r\nDuration= 250").Signal);
            Assert.Equal(250, ApplicationDtmfRelayParser.Parse("signal=3\nduration=250").Duration);
            Assert.Equal(5, ApplicationDtmfRelayParser.Parse("Signal=5").Signal);
            Assert.Null(ApplicationDtmfRelayParser.Parse("Duration=100"));
        }

        [Fact]
        public void AnOfferWithoutG711GetsA488_AndABye_OfNoCallA481()
        {
            // The remote party sends an INVITE whose SDP offers only payload type 18.
            var composition = Compose();
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            try
            {
                AbstractPhoneLine bob = DirectLine(composition, out int port);
                var incoming = new BlockingCollection<IPhoneCall>();
                bob.IncomingCall += (s, e) => incoming.Add(e.Item);
                int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 4000 RTP/AVP 18\r\n";
                Send(peer, port, Request("INVITE", port, peerPort, "c1", "1 INVITE", null, "Content-Type: application/sdp\r\n", sdp));
                // The line rings with a 180 before the application answers. The 488 only comes
                // after Answer finds no usable codec, and the call then ends as Rejected.
                Assert.StartsWith("SIP/2.0 180", Receive(peer, "180"));
                IPhoneCall call = Next(incoming);
                call.Answer();
                Assert.StartsWith("SIP/2.0 488", Receive(peer, "488"));
                Assert.Equal(CallState.Rejected, call.CallState);

                // A BYE with an unknown Call-ID and To tag matches no dialog and gets 481.
                Send(peer, port, Request("BYE", port, peerPort, "c2", "1 BYE", "b2", string.Empty, string.Empty));
                Assert.StartsWith("SIP/2.0 481", Receive(peer, "481"));
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void AnAnswerCrossingTheCancel_IsAckedAndEndedByBye()
        {
            var composition = Compose();
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            try
            {
                AbstractPhoneLine alice = DirectLine(composition, out int alicePort);
                int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                // The dialed URI carries the peer socket's port, so the INVITE reaches the test
                // socket.
                IPhoneCall call = alice.Dial("peer@127.0.0.1:" + peerPort);
                var states = States(call);
                call.Start();
                string invite = Receive(peer, "INVITE");
                Assert.StartsWith("INVITE ", invite);
                Send(peer, alicePort, Answer(invite, "180 Ringing", string.Empty));
                WaitFor(states, CallState.Ringing);

                // Hanging up while the call is ringing sends CANCEL.
                call.HangUp();
                Assert.StartsWith("CANCEL ", Receive(peer, "CANCEL"));
                string sdp = CallOfferAnswer.CreateDescription("127.0.0.1", Loopback.FreePort(), 1, new[] { 0 }, -1, MediaDirection.SendRecv);
                // The peer's 200 OK crosses that CANCEL. The line must still ACK it and then end
                // the now-established call with a BYE, sent to the Contact given here, before the
                // state reaches Completed.
                Send(peer, alicePort, Answer(invite, "200 OK", "Contact: <sip:peer@127.0.0.1:" + peerPort + ">\r\nContent-Type: application/sdp\r\n", sdp));
                Assert.StartsWith("ACK ", Receive(peer, "ACK"));
                Assert.StartsWith("BYE ", Receive(peer, "BYE"));
                WaitFor(states, CallState.Completed);
            }
            finally
            {
                composition.Close();
            }
        }

        /// <summary>An answer to the request text: its Via, From, Call-ID and CSeq, the To with a tag.</summary>
        internal static string Answer(string request, string status, string headers, string body = "")
        {
            // Local Line returns the first header line with that name in any letter case. First
            // throws if the request lacks the header.
            string[] lines = request.Split("\r\n");
            string Line(string name) => lines.First(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            // Every Via is copied in its original order, and the To gets ";tag=peer". The caller's
            // headers must each end in CRLF, because Content-Length is appended straight after
            // them.
            return "SIP/2.0 " + status + "\r\n" + string.Join("\r\n", lines.Where(l => l.StartsWith("Via:", StringComparison.OrdinalIgnoreCase)))
                + "\r\n" + Line("From") + "\r\n" + Line("To") + ";tag=peer\r\n" + Line("Call-ID") + "\r\n" + Line("CSeq") + "\r\n"
                + headers + "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
        }

        /// <summary>
        /// Each request gets a fresh branch starting with the RFC 3261 cookie z9hG4bK, so requests
        /// are never taken as retransmissions. The From tag is always p1, and the To tag appears
        /// only when toTag is not null.
        /// </summary>
        private static string Request(string method, int port, int peerPort, string callID, string cseq, string toTag, string headers, string body)
        {
            // Content-Length counts UTF-8 bytes rather than characters, which matches the bytes
            // Send puts on the wire.
            return method + " sip:bob@127.0.0.1:" + port + " SIP/2.0\r\n"
                + "Via: SIP/2.0/UDP 127.0.0.1:" + peerPort + ";branch=z9hG4bK" + Guid.NewGuid().ToString("N") + "\r\n"
                + "Max-Forwards: 70\r\nFrom: <sip:peer@127.0.0.1:" + peerPort + ">;tag=p1\r\n"
                + "To: <sip:bob@127.0.0.1:" + port + ">" + (toTag == null ? string.Empty : ";tag=" + toTag) + "\r\n"
                + "Call-ID: " + callID + "\r\nCSeq: " + cseq + "\r\nContact: <sip:peer@127.0.0.1:" + peerPort + ">\r\n"
                + headers + "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
        }

        internal static void Send(UdpClient peer, int port, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            peer.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>The first message starting with the text (status code or method); the others are passed over.</summary>
        internal static string Receive(UdpClient peer, string start)
        {
            // When five seconds pass without a datagram, Receive throws SocketException, and the
            // test fails there instead of hanging.
            peer.Client.ReceiveTimeout = 5000;
            IPEndPoint from = null;
            string text;
            do
            {
                // Datagrams that do not match, such as a 100 Trying or a retransmitted request,
                // are read and dropped.
                text = Encoding.UTF8.GetString(peer.Receive(ref from));
            }
            while (!text.StartsWith(start.Length == 3 && char.IsDigit(start[0]) ? "SIP/2.0 " + start : start + " "));
            return text;
        }
    }
}
