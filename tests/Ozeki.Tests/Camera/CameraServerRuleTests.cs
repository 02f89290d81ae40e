using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki.Camera;
using Xunit;
using static Ozeki.Tests.VoIP.SIPParserRuleTests;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The camera server's request handling, spoken raw over a TCP connection: OPTIONS, DESCRIBE,
    /// SETUP over TCP and UDP, PLAY, the session rules and the digest challenge.
    /// </summary>
    public class CameraServerRuleTests
    {
        /// <summary>A server that lets every request in without authentication.</summary>
        private sealed class OpenServer : CameraServer
        {
            protected override bool OnAuthenticationRequired(ICameraClient client, RtspMethod method) => true;
        }

        /// <summary>One RTSP connection: requests go out, answers and interleaved frames come in.</summary>
        private sealed class RtspConnection : IDisposable
        {
            private readonly TcpClient _tcp = new TcpClient();
            /// <summary>
            /// Bytes read past the end of one message wait here for the next call.
            /// </summary>
            private readonly List<byte> _pending = new List<byte>();
            private int _cseq;

            public RtspConnection(int port)
            {
                _tcp.Connect(IPAddress.Loopback, port);
                // A server that stays silent makes the read fail after 3 s rather than hang the
                // test.
                _tcp.ReceiveTimeout = 3000;
            }

            public List<byte[]> Frames { get; } = new List<byte[]>();

            public RtspMessage Request(string method, string uri, params string[] headers)
            {
                // CSeq starts at 1 and rises with each request; the empty line ends the headers.
                string text = $"{method} {uri} RTSP/1.0\r\nCSeq: {++_cseq}\r\n" + string.Concat(headers.Select(h => h + "\r\n")) + "\r\n";
                _tcp.GetStream().Write(Encoding.ASCII.GetBytes(text));
                while (true)
                {
                    byte[] next = Next();
                    // Interleaved frames start with '$'. Frames that arrive before the answer are
                    // kept in Frames, not lost.
                    if (next[0] != '$')
                    {
                        RtspMessage answer = RtspMessage.Parse(Encoding.UTF8.GetString(next));
                        // The answer must echo the request's CSeq.
                        Assert.Equal(_cseq, answer.CSeq);
                        return answer;
                    }
                    Frames.Add(next);
                }
            }

            /// <summary>The next message or interleaved frame.</summary>
            public byte[] Next()
            {
                byte[] buffer = new byte[65536];
                // GetLength returns 0 until the buffer holds one whole message or frame.
                while (RtspMessage.GetLength(_pending.ToArray()) == 0)
                {
                    int read = _tcp.GetStream().Read(buffer);
                    Assert.True(read > 0, "The server closed the connection.");
                    _pending.AddRange(buffer.AsSpan(0, read).ToArray());
                }
                int length = RtspMessage.GetLength(_pending.ToArray());
                byte[] message = _pending.Take(length).ToArray();
                // Whatever follows the message stays pending for the next call.
                _pending.RemoveRange(0, length);
                return message;
            }

            public void Dispose() => _tcp.Dispose();
        }

        private static string Url(CameraServerJobTests.Camera camera) => $"rtsp://127.0.0.1:{camera.Port}/live";

        [Fact]
        public void OptionsDescribeSetupPlay_OverTheConnection_SendInterleavedH264()
        {
            using var camera = new CameraServerJobTests.Camera(new OpenServer());
            using var rtsp = new RtspConnection(camera.Port);

            RtspMessage options = rtsp.Request("OPTIONS", Url(camera));
            Assert.Equal(RtspStatusCode.OK, options.StatusCode);
            Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY", "TEARDOWN", "GET_PARAMETER" }, options.GetHeaderValue("Public").Split(", "));

            RtspMessage describe = rtsp.Request("DESCRIBE", Url(camera), "Accept: application/sdp");
            Assert.Equal("application/sdp", describe.GetHeaderValue("Content-Type"));
            // The trailing slash lets the track controls resolve under /live/.
            Assert.Equal(Url(camera) + "/", describe.GetHeaderValue("Content-Base"));
            var sdp = Ozeki.VoIP.SDPMessage.Parse(describe.Body);
            // Payload 99 is the dynamic H.264 type; 0 is the static PCMU type. Both media lines
            // give port 0.
            Assert.Equal(new[] { "video 0 RTP/AVP 99", "audio 0 RTP/AVP 0" }, sdp.Media.Select(m => $"{m.MediaType} {m.Port} {m.Protocol} {string.Join(" ", m.Formats)}"));
            Assert.Contains("rtpmap:99 H264/90000", sdp.Media[0].Attributes);
            Assert.Contains("control:trackID=0", sdp.Media[0].Attributes);
            Assert.Contains("control:trackID=1", sdp.Media[1].Attributes);

            // Interleaved 4-5 asks for RTP on channel 4 and RTCP on channel 5.
            RtspMessage setup = rtsp.Request("SETUP", Url(camera) + "/trackID=0", "Transport: RTP/AVP/TCP;unicast;interleaved=4-5");
            Assert.Equal("RTP/AVP/TCP;unicast;interleaved=4-5", setup.GetHeaderValue("Transport"));
            // The session id comes before ';', the timeout after it.
            string session = setup.GetHeaderValue("Session").Split(';')[0];
            Assert.Equal("timeout=60", setup.GetHeaderValue("Session").Split(';')[1]);

            Assert.Equal(RtspStatusCode.OK, rtsp.Request("PLAY", Url(camera), "Session: " + session).StatusCode);
            // RTP of payload 99 on channel 4; the last packet of a frame is marked.
            while (rtsp.Frames.Count(f => (f[5] & 0x80) != 0) < 2)
            {
                rtsp.Frames.Add(rtsp.Next());
            }
            // Each frame is '$', the channel, a 2-byte length, then RTP. So byte 4 holds the
            // version and byte 5 the marker bit and payload type, and the loop waits for two
            // marked packets, two whole pictures.
            Assert.All(rtsp.Frames, f => Assert.Equal(new byte[] { (byte)'$', 4 }, f[..2]));
            Assert.All(rtsp.Frames, f => Assert.Equal((2, 99), (f[4] >> 6, f[5] & 0x7F)));
            Assert.Equal(RtspStatusCode.OK, rtsp.Request("GET_PARAMETER", Url(camera), "Session: " + session).StatusCode);
            Assert.Equal(RtspStatusCode.OK, rtsp.Request("TEARDOWN", Url(camera), "Session: " + session).StatusCode);
        }

        [Fact]
        public void SetupOverUdp_AnswersTheServerPorts_AndPlaySendsPcmuFromThem()
        {
            using var camera = new CameraServerJobTests.Camera(new OpenServer());
            using var rtsp = new RtspConnection(camera.Port);
            // Port 0 lets the system pick a free port.
            using var rtp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int clientPort = ((IPEndPoint)rtp.Client.LocalEndPoint).Port;

            RtspMessage setup = rtsp.Request("SETUP", Url(camera) + "/trackID=1", $"Transport: RTP/AVP;unicast;client_port={clientPort}-{clientPort + 1}");
            string transport = setup.GetHeaderValue("Transport");
            Assert.StartsWith($"RTP/AVP;unicast;client_port={clientPort}-{clientPort + 1};server_port=", transport);
            // The server's RTP port is the first number of server_port=a-b.
            int serverPort = int.Parse(transport.Split("server_port=")[1].Split('-')[0]);
            Assert.Equal(RtspStatusCode.OK, rtsp.Request("PLAY", Url(camera), "Session: " + setup.GetHeaderValue("Session").Split(';')[0]).StatusCode);

            rtp.Client.ReceiveTimeout = 3000;
            IPEndPoint from = null;
            byte[] packet = rtp.Receive(ref from);
            Assert.Equal(serverPort, from.Port);
            // Version 2, PCMU payload type 0, a 12-byte header and 160 bytes of payload, 20 ms at
            // 8 kHz.
            Assert.Equal((2, 0, 12 + 160), (packet[0] >> 6, packet[1] & 0x7F, packet.Length));
        }

        [Fact]
        public void RequestsOutsideTheSession_Get454_AnUnknownTrack404_ATransportWithoutPorts461()
        {
            using var camera = new CameraServerJobTests.Camera(new OpenServer());
            using var rtsp = new RtspConnection(camera.Port);

            // PLAY without a Session header gets 454.
            Assert.Equal(RtspStatusCode.SessionNotFound, rtsp.Request("PLAY", Url(camera)).StatusCode);
            Assert.Equal(RtspStatusCode.SessionNotFound, rtsp.Request("SETUP", Url(camera) + "/trackID=0", "Session: 1234", "Transport: RTP/AVP/TCP;interleaved=0-1").StatusCode);
            // Only trackID=0 and trackID=1 exist.
            Assert.Equal(RtspStatusCode.NotFound, rtsp.Request("SETUP", Url(camera) + "/trackID=2", "Transport: RTP/AVP/TCP;interleaved=0-1").StatusCode);
            // UDP without client_port gets 461.
            Assert.Equal(RtspStatusCode.UnsupportedTransport, rtsp.Request("SETUP", Url(camera) + "/trackID=0", "Transport: RTP/AVP;unicast").StatusCode);

            RtspMessage setup = rtsp.Request("SETUP", Url(camera) + "/trackID=0", "Transport: RTP/AVP/TCP;interleaved=0-1");
            Assert.Equal(RtspStatusCode.SessionNotFound, rtsp.Request("PLAY", Url(camera), "Session: 1234").StatusCode);
            // The Session value goes back whole, with ";timeout=60", and is still accepted.
            Assert.Equal(RtspStatusCode.OK, rtsp.Request("PLAY", Url(camera), "Session: " + setup.GetHeaderValue("Session")).StatusCode);
        }

        [Fact]
        public void ARequestWithoutCredentials_Gets401WithADigestChallenge_OnlyTheRfc2617ResponseGetsIn()
        {
            using var camera = new CameraServerJobTests.Camera(new CameraServerJobTests.PasswordServer("pw"));
            using var rtsp = new RtspConnection(camera.Port);

            RtspMessage challenge = rtsp.Request("DESCRIBE", Url(camera));
            Assert.Equal(RtspStatusCode.Unauthorized, challenge.StatusCode);
            string header = challenge.GetHeaderValue("WWW-Authenticate");
            Assert.StartsWith("Digest realm=\"OzekiStreamingServer\", nonce=\"", header);
            // The nonce is read as the last parameter, with its closing quote trimmed.
            string nonce = header.Split("nonce=\"")[1].TrimEnd('"');

            // RFC 2617 without qop: MD5(MD5(user:realm:password):nonce:MD5(method:uri)).
            string response = Md5(Md5("admin:OzekiStreamingServer:pw") + ":" + nonce + ":" + Md5("DESCRIBE:" + Url(camera)));
            RtspMessage answer = rtsp.Request("DESCRIBE", Url(camera),
                $"Authorization: Digest username=\"admin\", realm=\"OzekiStreamingServer\", nonce=\"{nonce}\", uri=\"{Url(camera)}\", response=\"{response}\"");
            Assert.Equal(RtspStatusCode.OK, answer.StatusCode);
            // The same response for another URI does not match it.
            Assert.Equal(RtspStatusCode.Unauthorized, rtsp.Request("DESCRIBE", Url(camera) + "/other",
                $"Authorization: Digest username=\"admin\", realm=\"OzekiStreamingServer\", nonce=\"{nonce}\", uri=\"{Url(camera)}/other\", response=\"{response}\"").StatusCode);
        }

        [Fact]
        public void TheTrial_TakesOneClientAtATime_ASecondConnectionIsClosed()
        {
            using var camera = new CameraServerJobTests.Camera(new OpenServer());
            using var first = new RtspConnection(camera.Port);
            Assert.Equal(RtspStatusCode.OK, first.Request("OPTIONS", Url(camera)).StatusCode);

            using (var second = new TcpClient())
            {
                second.Connect(IPAddress.Loopback, camera.Port);
                second.ReceiveTimeout = 3000;
                // Read returns 0 once the server closes the second connection; the timeout makes a
                // left-open connection fail the test rather than hang it.
                Assert.Equal(0, second.GetStream().Read(new byte[16]));
            }
            Assert.Single(camera.Server.ConnectedClients);
            // The first client is still served after the second was turned away.
            Assert.Equal(RtspStatusCode.OK, first.Request("OPTIONS", Url(camera)).StatusCode);
        }
    }
}
