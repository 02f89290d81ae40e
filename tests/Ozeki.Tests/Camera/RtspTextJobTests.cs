/*
 * Round-trips three messages through RtspParser: a DESCRIBE request, a 200 reply with an SDP body,
 * and a SETUP reply with Session and Transport headers. Each is parsed, its typed headers are
 * checked, and it is written back with ToRtspString. The first two are also parsed again, to show
 * that writing is stable. Headers the parser does not know, and parameters it does not keep, are
 * lost on the way back, so the expected strings remove them first.
 */
using Ozeki.Camera;
using Xunit;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// RtspParser turns RTSP text into requests and responses with typed headers,
    /// and ToRtspString writes them back.
    /// </summary>
    public class RtspTextJobTests
    {
        [Fact]
        public void Parser_ReadsARequestAndAResponse_IntoTypedHeaders_AndWritesThemBack()
        {
            string describe = "DESCRIBE rtsp://127.0.0.1:8554/live RTSP/1.0\r\n" +
                              "CSeq: 2\r\n" +
                              "Accept: application/sdp\r\n" +
                              "User-Agent: ffprobe\r\n" +
                              "X-Unknown: kept out\r\n" +
                              "\r\n";
            // IsType fails the test unless the text parses as a request.
            RtspRequest request = Assert.IsType<RtspRequest>(new RtspParser().Parse(describe));
            Assert.Equal(RtspMethod.DESCRIBE, request.RequestLine.Method);
            Assert.Equal("rtsp://127.0.0.1:8554/live", request.RequestLine.Location);
            Assert.Equal("RTSP/1.0", request.Version);
            Assert.Equal(2, request.Cseq);
            Assert.Equal("application/sdp", request.GetHeader<AcceptHeader>().ContentType);
            Assert.Equal("ffprobe", request.GetHeader<UserAgentHeader>().UserAgent);
            // Only CSeq, Accept and User-Agent are stored; the unknown X- header is not.
            Assert.Equal(3, request.Headers.Count);
            string written = request.ToRtspString();
            // Apart from the dropped header, the written text keeps the header order and the CRLF
            // line ends.
            Assert.Equal(describe.Replace("X-Unknown: kept out\r\n", ""), written);
            // Parsing the written text and writing it again gives the same text.
            Assert.Equal(written, new RtspParser().Parse(written).ToRtspString());

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=live\r\nm=video 0 RTP/AVP 96\r\na=control:track1\r\n";
            // Content-Length is sdp.Length in characters; the SDP is plain ASCII, so this also
            // counts its bytes.
            string reply = "RTSP/1.0 200 OK\r\n" +
                           "CSeq: 2\r\n" +
                           "Date: Mon, 14 Dec 2026 01:00:00 GMT\r\n" +
                           "Content-Base: rtsp://127.0.0.1:8554/live/\r\n" +
                           "Content-Type: application/sdp\r\n" +
                           "Content-Length: " + sdp.Length + "\r\n" +
                           "\r\n" + sdp;
            RtspResponse response = Assert.IsType<RtspResponse>(new RtspParser().Parse(reply));
            Assert.Equal(RtspStatusCode.OK, response.StatusLine.Status);
            Assert.Equal(2, response.Cseq);
            Assert.Equal("rtsp://127.0.0.1:8554/live/", response.GetHeader<ContentBaseHeader>().ContentBase);
            Assert.Equal(RtspContentType.SDP, response.GetHeader<ContentTypeHeader>().ContentType);
            // The length header is read as a number that equals the body's length.
            Assert.Equal(sdp.Length, response.GetHeader<ContentLengthHeader>().ContentLength);
            Assert.Equal(sdp, response.Body);

            // The body read back is whole again, so the written Content-Length matches the body
            // that is written.
            RtspResponse again = Assert.IsType<RtspResponse>(new RtspParser().Parse(response.ToRtspString()));
            Assert.Equal(sdp, again.Body);
            Assert.Equal(response.ToRtspString(), again.ToRtspString());
            // The rewritten reply begins with the whole original, so the Date header, the other
            // headers and the body keep their text and place.
            Assert.StartsWith(reply, again.ToRtspString());

            string setupReply = "RTSP/1.0 200 OK\r\n" +
                                "CSeq: 3\r\n" +
                                "Server: camera\r\n" +
                                "Session: 12345678;timeout=60\r\n" +
                                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n" +
                                "\r\n";
            RtspResponse setup = Assert.IsType<RtspResponse>(new RtspParser().Parse(setupReply));
            SessionHeader session = setup.GetHeader<SessionHeader>();
            Assert.Equal("12345678", session.Session);
            // The timeout is read from the Session header even though it is not written back.
            Assert.Equal(60, session.Timeout);
            TransportSpec transport = Assert.Single(setup.GetHeader<TransportHeader>().Specs);
            Assert.Equal("RTP/AVP/TCP", transport.Protocol.Protocol);
            // The interleaved parameter is the last in the spec, after unicast.
            InterleavedTransportParam channels = Assert.IsType<InterleavedTransportParam>(transport.Params.Last());
            Assert.Equal(0, channels.FirstChannel);
            // "0-1" gives channel 0 for RTP and 1 for RTCP.
            Assert.Equal(1, channels.LastChannel);
            // The Session header writes back its id only.
            Assert.Equal(setupReply.Replace(";timeout=60", ""), setup.ToRtspString());
        }
    }
}
