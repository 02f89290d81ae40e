/*
 * Runs two in-process SIP stacks over the loopback address to check the SIP transport layer end to
 * end. It then checks, on their own, outgoing header and incoming SDP rewriting, the message
 * logger, digest challenges and credentials, ID generation and RTCP compound packets. Each SIP
 * test builds fresh stacks with using declarations, so their sockets are released when the test
 * ends. The callee must listen before the caller sends, because requests are addressed to the
 * endpoint that Listen returns. Arriving messages are read back in order with Next.
 */
using System.Collections.Concurrent;
using System.Net;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The jobs of the SIP transport layer, message hooks, SIP trace, digest authentication, IDs
    /// and RTCP, on 127.0.0.1.
    /// </summary>
    public class VoIPJobTests
    {
        /// <summary>
        /// Runs once per transport so the UDP and TCP paths pass the same assertions.
        /// </summary>
        [Theory]
        [InlineData(TransportType.Udp)]
        [InlineData(TransportType.Tcp)]
        public void TransportLayers_ExchangeRequestAndResponse(TransportType type)
        {
            using var caller = new SipStack();
            using var callee = new SipStack { Answer = SipStack.Ok };
            IPEndPoint listened = callee.Listen(type);

            // Opens an explicit transport from the caller to the callee's endpoint; the request is
            // tied to it through TransportInfo, so its local port is the source the callee sees
            // and the rport assertion compares against.
            TransportInfo transport = caller.Layer.CreateAndConnectTransport("127.0.0.1", type, listened, "127.0.0.1");
            Assert.NotNull(transport);
            // The Via names a host and port the request does not come from; the callee marks the
            // source in it, and the response goes back by the connection (TCP) or to the source
            // address and port that rport asked for (UDP).
            Request request = SipStack.Options(listened, type, "caller.invalid:9", new ViaParams("rport", null));
            request.TransportInfo = transport;
            caller.Layer.TransmitMessage(request);

            Request received = callee.Next<Request>();
            Assert.Equal(MethodType.Options, received.RequestLine.Method.Type);
            Assert.Equal(request.CallID.Value, received.CallID.Value);
            Assert.Equal("caller.invalid", received.GetFirstVia().SentBy.Item1);
            Assert.Equal("127.0.0.1", received.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Received).Value);
            Assert.Equal(transport.LocalEndPoint.Port.ToString(), received.GetFirstVia().FirstViaParam.GetExtensionParam("rport").Value);
            Assert.Equal("alice", received.From.AddrSpec.Username);

            // The response reaches the caller at all, which shows the return path works even
            // though the sent-by address cannot be reached.
            Response response = caller.Next<Response>();
            Assert.Equal(200, response.StatusLine.StatusCode);
            Assert.Equal(request.CallID.Value, response.CallID.Value);
            // Ends by requiring NothingArrives on both stacks, so any further message after the
            // exchange fails the test.
            Assert.True(callee.NothingArrives() && caller.NothingArrives());
        }

        /// <summary>
        /// Ignores the original value and returns a fixed replacement line; Name and CompactName
        /// identify what it targets, and the SDP use passes null for the compact name.
        /// </summary>
        private class Rewrite : IHeaderModifier
        {
            public Rewrite(string name, string compactName, string line)
            {
                Name = name;
                CompactName = compactName;
                Line = line;
            }

            public string Name { get; }

            public string CompactName { get; }

            public string Line { get; }

            /// <summary>
            /// Returns a whole line with the header name included, e.g. "Subject: rewritten", and
            /// the received Subject then reads just "rewritten".
            /// </summary>
            public string Modify(string originalValue) => Line;
        }

        [Fact]
        public void Manipulators_RewriteTheMatchedHeaderOnTheWayOut_AndTheSdpLineOnTheWayIn()
        {
            using var caller = new SipStack();
            using var callee = new SipStack();
            var headers = new SIPHeaderModifier();
            // Registered as outgoing on the caller, so the rewrite applies as the message leaves
            // and not to the request object kept in this test.
            headers.AddOutgoingModifier(new Rewrite("Subject", "s", "Subject: rewritten"));
            caller.Layer.SetSIPMessageManipulator(headers);
            var sdp = new SDPAttributeModifier();
            // Registered as incoming on the callee; "s" targets the SDP session-name line, so
            // "s=call" arrives as "s=rewritten".
            sdp.AddIncomingModifier(new Rewrite("s", null, "s=rewritten"));
            callee.Layer.SetSDPMessageManipulator(sdp);
            IPEndPoint listened = callee.Listen(TransportType.Udp);

            Request request = caller.OptionsTo(listened);
            request.AddHeader(new ValueHeader(HeaderType.Subject, "original"));
            // Declares the body as application/sdp; the body's lines below are CRLF-terminated as
            // SDP requires.
            request.AddHeader(new ContentType(new VoIPMediaType("application", "sdp"), null));
            request.SetBody("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=call\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 4000 RTP/AVP 0\r\n");
            caller.Layer.TransmitMessage(request);

            Request received = callee.Next<Request>();
            Assert.Equal("rewritten", ((ValueHeader)received.GetHeader(HeaderType.Subject)).Value);
            Assert.Contains("s=rewritten\r\n", received.Body);
            // The media line still parses after the rewrite, with port 4000 intact.
            Assert.Equal(4000, received.SDP.Media.Single().Port);
            // The sender's own message and the lines no modifier names stay as they were.
            Assert.Equal("original", ((ValueHeader)request.GetHeader(HeaderType.Subject)).Value);
            Assert.Equal(request.CallID.Value, received.CallID.Value);
            Assert.Contains("o=- 1 1 IN IP4 127.0.0.1\r\n", received.Body);
        }

        [Fact]
        public void SipMessageLogger_RaisesSentAndReceivedTexts_UntilStopped()
        {
            // Concurrent queues, because the logger events may fire on transport threads rather
            // than the test thread.
            var sent = new ConcurrentQueue<string>();
            var received = new ConcurrentQueue<string>();
            var logger = new SIPMessageLogger();
            logger.SIPMessageSent += (s, e) => sent.Enqueue(e.Item);
            logger.SIPMessageReceived += (s, e) => received.Enqueue(e.Item);
            using var caller = new SipStack();
            using var callee = new SipStack { Answer = SipStack.Ok };
            IPEndPoint listened = callee.Listen(TransportType.Udp);
            TransportInfo transport = caller.Layer.CreateAndConnectTransport("127.0.0.1", TransportType.Udp, listened, "127.0.0.1");

            // Performs one full OPTIONS round trip over the fixed transport and returns only after
            // both the request and the response have been taken, so the logged texts are complete
            // before they are counted.
            Request Exchange()
            {
                // The sent-by carries the transport's real local port, so the response can return
                // without rport.
                Request request = SipStack.Options(listened, TransportType.Udp, "127.0.0.1:" + transport.LocalEndPoint.Port);
                request.TransportInfo = transport;
                caller.Layer.TransmitMessage(request);
                callee.Next<Request>();
                caller.Next<Response>();
                return request;
            }

            logger.Start();
            string callId = Exchange().CallID.Value;
            // Both layers log: the request and the response were each sent once and received once.
            Assert.Equal(2, sent.Count(text => text.Contains(callId)));
            Assert.Equal(2, received.Count(text => text.Contains(callId)));
            // The start line pins the exact request URI, including the callee's listening port.
            Assert.Contains(sent, text => text.StartsWith("OPTIONS sip:bob@127.0.0.1:" + listened.Port + " SIP/2.0\r\n") && text.Contains(callId));
            Assert.Contains(received, text => text.StartsWith("SIP/2.0 200 OK\r\n") && text.Contains(callId));

            // After Stop, a fresh exchange with a new Call-ID must leave no text in either queue
            // that mentions that ID.
            logger.Stop();
            string laterId = Exchange().CallID.Value;
            Assert.DoesNotContain(sent.Concat(received), text => text.Contains(laterId));
        }

        [Fact]
        public void CredentialFactory_AnswersTheRfc2617Challenge_AndMakesChallengesThatParseBack()
        {
            // Parses a WWW-Authenticate header offering qop auth and auth-int; ParseHeader returns
            // a sequence, hence Single.
            Header header = SIP3261Parser.ParseHeader("WWW-Authenticate",
                "Digest realm=\"testrealm@host.com\", qop=\"auth,auth-int\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\", opaque=\"5ccae9def942d440d1994483c5976ee6\"").Single();
            Challenge challenge = ((AuthenticateHeader)header).Challenge;

            // The factory picks the scheme from the challenge; with qop present it yields the MD5
            // qop-auth scheme asserted below.
            IDigestScheme scheme = new CredentialFactory().CreateDigestScheme(challenge);
            Credentials credentials = scheme.ComputeCredentials(challenge, "GET", "/dir/index.html", "Mufasa", "Circle Of Life", null, "0a4f113b");

            Assert.IsType<DigestMD5QopAuthScheme>(scheme);
            // The expected response is the fixed digest for these fixed inputs, and the opaque
            // value is copied from the challenge unchanged.
            Assert.Equal("66e7128c4fbc588fcd16d09cde9d8482", credentials.GetResponseItem(DigElementType.DResponse).Value);
            Assert.Equal("5ccae9def942d440d1994483c5976ee6", credentials.GetResponseItem(DigElementType.Opaque).Value);
            // Serialising the credentials and parsing them back as an Authorization header must
            // give an equal object, so the string form loses nothing.
            Credentials parsed = ((AuthorizationHeader)SIP3261Parser.ParseHeader("Authorization", credentials.SIPStringPart()).Single()).Credentials;
            Assert.Equal(credentials, parsed);

            // Builds a challenge whose last argument appears as stale=true after a round trip
            // through Proxy-Authenticate, and which offers qop auth only.
            Challenge made = scheme.CreateChallenge("example.org", "abc123", true);
            Challenge madeParsed = ((AuthenticateHeader)SIP3261Parser.ParseHeader("Proxy-Authenticate", made.SIPStringPart()).Single()).Challenge;
            Assert.Equal(made, madeParsed);
            Assert.Equal("true", madeParsed.GetElement(DigElementType.Stale).Value);
            Assert.Equal("auth", madeParsed.GetElement(DigElementType.Qop).Value);
        }

        [Fact]
        public void IdFactory_AndRtcpCompoundPackets()
        {
            // Tags and Call-IDs are lowercase letters, 8 for a tag and 50 for a Call-ID, and
            // consecutive values differ.
            IIDFactory ids = new SIPIDFactory();
            string tag = ids.CreateFromTag();
            Assert.Matches("^[a-z]{8}$", tag);
            Assert.NotEqual(tag, ids.CreateToTag());
            Assert.Matches("^[a-z]{50}$", ids.CreateCallID());
            Assert.NotEqual(ids.CreateBranch(), ids.CreateBranch());

            // One report block is shared by the SR and the RR, so both packets must decode the
            // same fields.
            var report = new RTCPReceptionReport { Ssrc = 0x22222222, FractionLost = 12, CumulativeLost = 300, ExtendedHighestSeq = 70000, Jitter = 41, LastSrTimestamp = 0x12345678, DelaySinceLastSr = 655 };
            var senderInfo = new RTCPSenderInformation { NtpTimestampMsw = 3900000000, NtpTimestampLsw = 123456, RtpTimestamp = 8000, SenderPacketCount = 50, SenderOctetCount = 8000 };
            // Order matters, because the parsed packet types are compared in sequence.
            var compound = new RTCPPacketCompound(new RTCPPacket[]
            {
                new RTCPPacketSR(0x11111111, senderInfo, new[] { report }),
                new RTCPPacketRR(0x11111111, new[] { report }),
                new RTCPPacketSDES(0x11111111, "alice@127.0.0.1"),
                new RTCPPacketBYE(0x11111111),
            });

            // Parse reads the packets back from the concatenated wire bytes of the compound.
            RTCPPacketCompound parsed = RTCPPacketCompound.Parse(compound.Bytes);

            Assert.Equal(new[] { RTCPPacketType.SR, RTCPPacketType.RR, RTCPPacketType.SDES, RTCPPacketType.BYE }, parsed.Packets.Select(p => p.PacketType));
            Assert.All(parsed.Packets, p => Assert.Equal(0x11111111u, p.GetSsrc()));
            var sr = (RTCPPacketSR)parsed.Packets[0];
            // Compares the combined NtpTimestamp, which covers both the most and least significant
            // words.
            Assert.Equal(senderInfo.NtpTimestamp, sr.SenderInfo.NtpTimestamp);
            Assert.Equal(8000u, sr.SenderInfo.SenderOctetCount);
            RTCPReceptionReport block = ((RTCPPacketRR)parsed.Packets[1]).ReportBlocks.Single();
            // Tuples compare every report field in one assertion.
            Assert.Equal((report.Ssrc, report.FractionLost, report.CumulativeLost, report.ExtendedHighestSeq, report.Jitter, report.LastSrTimestamp, report.DelaySinceLastSr),
                (block.Ssrc, block.FractionLost, block.CumulativeLost, block.ExtendedHighestSeq, block.Jitter, block.LastSrTimestamp, block.DelaySinceLastSr));
            Assert.Equal("alice@127.0.0.1", ((RTCPPacketSDES)parsed.Packets[2]).Chunks.Single().SdesItems.Single().DataStr);
            // Re-encoding the parsed compound must reproduce the original bytes exactly.
            Assert.Equal(compound.Bytes, parsed.Bytes);
        }
    }
}
