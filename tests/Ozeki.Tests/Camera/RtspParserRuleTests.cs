/*
 * Feeds RTSP text to RtspParser and checks what it keeps as typed headers, what it drops, and what
 * ToRtspString writes back. The two helpers are shared: Parse makes a new parser for each message,
 * and Reply wraps header lines in a 200 OK status line, so a test can focus on one header. The
 * parser turns malformed input into a null message or a missing header rather than an exception,
 * and most tests assert those nulls.
 */
using System.Net;
using Ozeki.Camera;
using Ozeki.Network;
using Xunit;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The rules of the RTSP text layer: header names, the Transport header, body framing, digest
    /// challenges, RTP-Info and malformed input.
    /// </summary>
    public class RtspParserRuleTests
    {
        private static AbstractRtspMessage Parse(string text)
        {
            return new RtspParser().Parse(text);
        }

        /// <summary>
        /// Reply("CSeq: 1") parses "RTSP/1.0 200 OK\r\nCSeq: 1\r\n\r\n"; each header gets its own
        /// CRLF, and one more CRLF ends the headers.
        /// </summary>
        private static RtspResponse Reply(params string[] headers)
        {
            // IsType fails the test when the parser gives null or a request instead of a response.
            return Assert.IsType<RtspResponse>(Parse("RTSP/1.0 200 OK\r\n" + string.Join("", headers.Select(h => h + "\r\n")) + "\r\n"));
        }

        [Fact]
        public void HeaderNames_AreCaseInsensitive_AndLfOnlyLinesParse()
        {
            // Lines end in bare LF, and the header names are in lower or upper case.
            AbstractRtspMessage message = Parse("OPTIONS * RTSP/1.0\ncseq: 7\nCONTENT-LENGTH: 0\npublic: OPTIONS, DESCRIBE, FOO, GET_PARAMETER\n\n");

            Assert.Equal(7, message.Cseq);
            Assert.Equal(0, message.GetHeader<ContentLengthHeader>().ContentLength);
            // An unknown method is left out of the Public list.
            Assert.Equal(new[] { RtspMethod.OPTIONS, RtspMethod.DESCRIBE, RtspMethod.GET_PARAMETER }, message.GetHeader<PublicHeader>().Methods);
            // The header is written under its canonical name, with the methods comma-joined and no
            // spaces.
            Assert.Equal("Public: OPTIONS,DESCRIBE,GET_PARAMETER", message.GetHeader<PublicHeader>().ToRtspString());
        }

        [Fact]
        public void TransportHeader_ReadsEachSpecAndParameter_AndDropsMalformedParameters()
        {
            // The quoted mode value holds a comma, yet two specs come back, so the split between
            // specs skips commas inside quotes.
            RtspResponse reply = Reply("Transport: RTP/AVP;unicast;client_port=5000-5001;server_port=6970-6971;ssrc=1A2B3C4D;mode=\"PLAY,RECORD\"," +
                                       " RTP/AVP/UDP;multicast;destination=127.0.0.1;ttl=16;client_port=7000;server_port=abc;x-custom=1");

            TransportSpec[] specs = reply.GetHeader<TransportHeader>().Specs.ToArray();
            Assert.Equal(2, specs.Length);
            Assert.Equal("RTP/AVP", specs[0].Protocol.Protocol);
            TransportParam[] first = specs[0].Params.ToArray();
            // The first parameter is the bare unicast flag, written back without a value.
            Assert.Equal("unicast", first[0].ToRtspString());
            Assert.Equal(new[] { TransportParamType.ClientPort, TransportParamType.ServerPort, TransportParamType.Ssrc, TransportParamType.Mode },
                         first.Skip(1).Select(p => p.Type));
            // A "5000-5001" range gives the RTP port before the dash and the RTCP port after it.
            PortTransportParam client = Assert.IsType<PortTransportParam>(first[1]);
            Assert.Equal(5000, client.RtpPort);
            Assert.Equal(5001, client.RtcpPort);
            PortTransportParam server = Assert.IsType<PortTransportParam>(first[2]);
            Assert.Equal(6970, server.RtpPort);
            Assert.Equal(6971, server.RtcpPort);
            // The ssrc is kept as its text and is not read as a hex number.
            Assert.Equal("1A2B3C4D", Assert.IsType<GenericTransportParam>(first[3]).Value);
            Assert.Equal(new[] { RtspMethod.PLAY, RtspMethod.RECORD }, Assert.IsType<ModeParam>(first[4]).Methods);

            // A single client port has no RTCP port; a server_port that is no number is left out.
            TransportParam[] second = specs[1].Params.ToArray();
            // second[0] is the multicast flag, so destination, ttl and client_port follow at 1, 2
            // and 3.
            Assert.Equal("127.0.0.1", Assert.IsType<DestinationTransportParam>(second[1]).Destination);
            Assert.Equal(16, Assert.IsType<TtlTransportParam>(second[2]).Ttl);
            PortTransportParam single = Assert.IsType<PortTransportParam>(second[3]);
            Assert.Equal(7000, single.RtpPort);
            Assert.Null(single.RtcpPort);
            Assert.DoesNotContain(second, p => p.Type == TransportParamType.ServerPort);
            // An unknown parameter is kept under its own name.
            Assert.Equal("x-custom", second.Last().Name);

            // On writing, the second spec follows the comma without the space, server_port=abc is
            // gone, and the quotes around mode come back.
            Assert.Equal("Transport: RTP/AVP;unicast;client_port=5000-5001;server_port=6970-6971;ssrc=1A2B3C4D;mode=\"PLAY,RECORD\"," +
                         "RTP/AVP/UDP;multicast;destination=127.0.0.1;ttl=16;client_port=7000;x-custom=1",
                         reply.GetHeader<TransportHeader>().ToRtspString());

            // A Transport header without a protocol is no header.
            Assert.Null(Reply("Transport: ;unicast").GetHeader<TransportHeader>());
        }

        [Fact]
        public void ContentLength_FramesTheBody()
        {
            // Content-Length 6 covers exactly "v=0\r\nx": v, =, 0, CR, LF and x.
            string head = "RTSP/1.0 200 OK\r\nCSeq: 4\r\nContent-Length: 6\r\n\r\n";

            // Exactly Content-Length characters are the body; what follows belongs to the next message.
            Assert.Equal("v=0\r\nx", Parse(head + "v=0\r\nxRTSP/1.0 200 OK\r\n").Body);
            // A body cut short is taken as far as it came.
            Assert.Equal("v=0", Parse(head + "v=0").Body);
            // Without Content-Length nothing after the blank line is read.
            Assert.Null(Parse("RTSP/1.0 200 OK\r\nCSeq: 4\r\n\r\nv=0\r\n").Body);
            // The only "6" in head is the length, so this gives a length of 0 and an empty body,
            // unlike the null body when there is no Content-Length.
            Assert.Equal("", Parse(head.Replace("6", "0")).Body);
        }

        [Fact]
        public void WwwAuthenticate_ReadsTheSchemeAndItsDigestParameters()
        {
            RtspResponse reply = Assert.IsType<RtspResponse>(Parse("RTSP/1.0 401 Unauthorized\r\nCSeq: 3\r\n" +
                "WWW-Authenticate: Digest realm=\"IP Camera\", nonce=\"a1b2c3\", algorithm=MD5\r\n\r\n"));

            Assert.Equal(RtspStatusCode.Unauthorized, reply.StatusLine.Status);
            WWWAuthenticateHeader header = reply.GetHeader<WWWAuthenticateHeader>();
            AuthSpec digest = Assert.Single(header.Specs);
            Assert.Equal(AuthenticationSchemes.Digest, digest.Scheme);
            // Quotes around values are stripped when read.
            Assert.Equal(new[] { "realm=IP Camera", "nonce=a1b2c3", "algorithm=MD5" }, digest.Params.Select(p => p.Name + "=" + p.Value));
            // Every value is written back in quotes, including algorithm, which came unquoted.
            Assert.Equal("WWW-Authenticate: Digest realm=\"IP Camera\", nonce=\"a1b2c3\", algorithm=\"MD5\"", header.ToRtspString());
            Assert.Equal("RTSP/1.0 401 Unauthorized", reply.StatusLine.ToRtspString());

            // A lowercase header name and scheme are still recognised.
            Assert.Equal(AuthenticationSchemes.Basic, Assert.Single(Reply("www-authenticate: basic realm=\"cam\"").GetHeader<WWWAuthenticateHeader>().Specs).Scheme);
            // A scheme other than Digest and Basic gives no header.
            Assert.Null(Reply("WWW-Authenticate: Bearer realm=\"cam\"").GetHeader<WWWAuthenticateHeader>());
        }

        [Fact]
        public void RtpInfo_GivesEachUrlItsOwnParameters()
        {
            // A comma separates the two entries, and each url owns the seq and rtptime after it.
            RtpInfoHeader header = Reply("RTP-Info: url=rtsp://127.0.0.1/live/track1;seq=17;rtptime=1000,url=rtsp://127.0.0.1/live/track2;seq=5;rtptime=2000")
                .GetHeader<RtpInfoHeader>();

            // GetValue gives the header value without its name, in the same form as it was read.
            Assert.Equal("url=rtsp://127.0.0.1/live/track1;seq=17;rtptime=1000,url=rtsp://127.0.0.1/live/track2;seq=5;rtptime=2000", header.GetValue());
            Assert.Equal(new[] { "rtsp://127.0.0.1/live/track1", "rtsp://127.0.0.1/live/track2" }, header.RtpInfos.Select(i => i.StreamUrl));
            // An RTP time is unsigned 32-bit, so one above int range is kept.
            Assert.Equal("url=rtsp://127.0.0.1/live/track1;seq=17;rtptime=3000000000",
                         Reply("RTP-Info: url=rtsp://127.0.0.1/live/track1;seq=17;rtptime=3000000000").GetHeader<RtpInfoHeader>().GetValue());
        }

        [Fact]
        public void SsrcAndSessionId_RunToTheirDelimiter()
        {
            RtspParser parser = new RtspParser();

            // The SSRC runs from "ssrc=" up to the next ';'.
            Assert.Equal("1A2B3C4D", parser.GetSSRC("Transport: RTP/AVP;unicast;ssrc=1A2B3C4D;mode=play\r\n"));
            // Without a header name or a following ';', the value runs to the end of the text.
            Assert.Equal("1A2B3C4D", parser.GetSSRC("RTP/AVP;unicast;ssrc=1A2B3C4D"));
            // The header name is matched in lower case, and the id stops at ';' before the
            // timeout.
            Assert.Equal("12345678", parser.GetSession("session: 12345678;timeout=60\r\n"));
            Assert.Equal("A1B2C3D4E5F6", parser.GetSession("session: A1B2C3D4E5F6"));
        }

        [Fact]
        public void InterleavedFrame_AfterStrayBytes_WaitsForItsWholeHeader()
        {
            // The connection info only builds the handler; port 5554 matches the end point the
            // chunks come from.
            RtspConnectionInfo info = new RtspConnectionInfo(new RtspConfig("rtsp://127.0.0.1:5554/live", new NetworkCredential("admin", "secret"), TransportType.TCP));
            MediaChannelHandler handler = new MediaChannelHandler(IPCameraFactory.Manager.DependencyContainer, info);
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, 5554);

            // The '$' ends the chunk, so its header comes with the next one.
            handler.OnTcpRtpReceived(endPoint, new byte[] { 1, 2, 3, (byte)'$' });
            // By RTSP interleaved framing, the bytes after '$' are channel 0, a two-byte length of
            // 1 and one payload byte, 9; the test passes if neither call throws.
            handler.OnTcpRtpReceived(endPoint, new byte[] { 0, 0, 1, 9 });
        }

        [Fact]
        public void MalformedInput_IsRejectedOrSkipped()
        {
            Assert.Null(Parse(""));
            // Without an RTSP request or status line, the text is no message.
            Assert.Null(Parse("hello world\r\n\r\n"));
            // "RTSP/1" is not taken as a version.
            Assert.Null(Parse("DESCRIBE rtsp://127.0.0.1/live RTSP/1\r\n\r\n"));
            // A status code RTSP does not define is no response.
            Assert.Null(Parse("RTSP/1.0 299 Odd\r\nCSeq: 1\r\n\r\n"));
            // 454 is a defined status code, so the response parses even without headers.
            Assert.Equal(RtspStatusCode.SessionNotFound, Assert.IsType<RtspResponse>(Parse("RTSP/1.0 454 Session Not Found\r\n\r\n")).StatusLine.Status);

            // A header value that does not parse is left out; a line without a colon ends the headers.
            RtspResponse reply = Reply("CSeq: abc", "Session: 42", "no colon here", "Content-Base: rtsp://127.0.0.1/");
            // The CSeq value "abc" does not parse, so the header is left out and Cseq stays 0.
            Assert.Equal(0, reply.Cseq);
            // Headers after a bad value are still read.
            Assert.Equal("42", reply.GetHeader<SessionHeader>().Session);
            // Content-Base follows the line without a colon, so it is never read.
            Assert.Null(reply.GetHeader<ContentBaseHeader>());
            // text/plain is no content type the header keeps, so the header is left out.
            Assert.Null(Reply("Content-Type: text/plain").GetHeader<ContentTypeHeader>());
            // Only the npt form of Range is kept, and it is written back as given.
            Assert.Null(Reply("Range: clock=0-").GetHeader<RangeHeader>());
            Assert.Equal("Range: npt=0.000-", Reply("Range: npt=0.000-").GetHeader<RangeHeader>().ToRtspString());
        }
    }
}
