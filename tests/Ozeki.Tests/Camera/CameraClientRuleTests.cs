/*
 * Drives the RTSP client state machine without a network by handing it server replies built as
 * text, then checks the requests it returns and the events it raises. Whole IPCamera objects are
 * also run against a local camera server or a bare TcpListener, and the connection-string parser
 * and the video grid are checked. The nested Machine wires one RtspStateHandler to collectors.
 * Start takes the first request, and each Answer parses a reply whose CSeq matches a request
 * registered as pending, then returns the next request or null. Events and keep-alives land in
 * blocking collections, so a test can wait for ones raised on timer threads.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Ozeki.Camera;
using Ozeki.Media;
using Ozeki.Network;
using Xunit;
using static Ozeki.Tests.VoIP.SIPParserRuleTests;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The rules of the camera client's RTSP state machine, fed the server's replies as text:
    /// the handshake's order, SETUP per track over TCP (channel pairs) and UDP (the server's
    /// port), the keep-alive, one digest answer to 401, failing replies and the teardown; then the
    /// connection string and the grid's crop.
    /// </summary>
    public class CameraClientRuleTests
    {
        /// <summary>
        /// One H.264 video track and two audio tracks, with payloads 0 and 8. Their control values
        /// trackID=0, 1 and 2 are appended to the Content-Base to form each SETUP URL, so the SETUP
        /// loop below runs three times.
        /// </summary>
        private const string Sdp = "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=test\r\nt=0 0\r\n" +
            "m=video 0 RTP/AVP 99\r\na=rtpmap:99 H264/90000\r\na=control:trackID=0\r\n" +
            "m=audio 0 RTP/AVP 0\r\na=control:trackID=1\r\n" +
            "m=audio 0 RTP/AVP 8\r\na=control:trackID=2\r\n";

        /// <summary>A state machine on the factory's dependencies, with its events collected.</summary>
        private sealed class Machine
        {
            /// <summary>
            /// The state handler and its media channel handler share one connection info, built
            /// from a fixed loopback URL and the admin/secret credential that the digest test
            /// hashes.
            /// </summary>
            public Machine(TransportType protocol)
            {
                var config = new RtspConfig("rtsp://127.0.0.1:5554/live", new NetworkCredential("admin", "secret"), protocol);
                Info = new RtspConnectionInfo(config);
                var container = IPCameraFactory.Manager.DependencyContainer;
                Handler = new RtspStateHandler(container, Info, new MediaChannelHandler(container, Info), new RtspClientInfo { Username = "admin", Password = "secret" });
                // Each event becomes a short string, so a test can compare the order of errors,
                // setup, streaming and teardown with Take.
                Handler.ErrorOccurred += (s, e) => Events.Add("error " + e.ErrorType);
                Handler.TeardownRequested += (s, e) => Events.Add("teardown");
                Handler.SetupCompleted += (s, e) => Events.Add("setup completed");
                Handler.StreamingStarted += (s, e) => Events.Add("streaming");
                // Keep-alives come from the handler's session timer rather than from
                // GetNextRequest, so they are collected apart, and a test must register one as
                // pending itself before answering it.
                Handler.RefreshSessionTimeout += (s, e) => KeepAlives.Add(e.GetParameterRequest);
            }

            public RtspConnectionInfo Info { get; }

            public RtspStateHandler Handler { get; }

            /// <summary>
            /// Take blocks until the next event arrives, which lets a test wait for events raised
            /// after a reply or on another thread.
            /// </summary>
            public BlockingCollection<string> Events { get; } = new BlockingCollection<string>();

            public BlockingCollection<RtspRequest> KeepAlives { get; } = new BlockingCollection<RtspRequest>();

            /// <summary>The first request, sent (kept as pending).</summary>
            public RtspRequest Start() => Sent(Handler.GetNextRequest(null));

            /// <summary>The server's reply to a request, and the request that follows it.</summary>
            public RtspRequest Answer(RtspRequest request, string status, params string[] headers)
            {
                // A string starting with v= is taken as the SDP body, and every other string is a
                // header line. For example, Answer(options, "200 OK", "Public: OPTIONS") gives a
                // status line, a CSeq echoing the request, the Public line and a blank line.
                string body = headers.FirstOrDefault(h => h.StartsWith("v=")) ?? "";
                string head = string.Join("", headers.Where(h => !h.StartsWith("v=")).Select(h => h + "\r\n"));
                // CSeq copies the request's so the handler can match the reply to its pending
                // request. Content-Length counts characters, which equals bytes for this ASCII
                // SDP.
                string text = $"RTSP/1.0 {status}\r\nCSeq: {request.Cseq}\r\n{head}" + (body.Length > 0 ? $"Content-Length: {body.Length}\r\n\r\n{body}" : "\r\n");
                // The text goes through the real parser, so the handler sees the same kind of
                // object a socket read would give.
                return Sent(Handler.GetNextRequest((RtspResponse)new RtspParser().Parse(text)));
            }

            private RtspRequest Sent(RtspRequest request)
            {
                // A null request means the exchange is over, and only real requests are
                // registered, since replies are matched to pending ones.
                if (request != null)
                {
                    Info.AddPendingRequest(request);
                }
                return request;
            }
        }

        /// <summary>
        /// Gives the value of the first header with that name, or null when there is none, as for
        /// Session on the first SETUP.
        /// </summary>
        private static string Header(RtspRequest request, string name) =>
            request.Headers.FirstOrDefault(h => h.Name == name)?.GetValue();

        [Fact]
        public void Tcp_OptionsDescribeOneSetupPerTrackOnItsChannelPairPlay_ThenKeepAliveAndTeardown()
        {
            var machine = new Machine(TransportType.Tcp);
            RtspRequest options = machine.Start();
            Assert.Equal(RtspMethod.OPTIONS, options.RequestLine.Method);
            RtspRequest describe = machine.Answer(options, "200 OK", "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER");
            Assert.Equal(RtspMethod.DESCRIBE, describe.RequestLine.Method);

            // The Content-Base ends in a slash, so each SETUP location is that base followed by
            // the track's control value.
            RtspRequest setup = machine.Answer(describe, "200 OK", "Content-Base: rtsp://127.0.0.1:5554/live/", "Content-Type: application/sdp", Sdp);
            for (int track = 0; track < 3; track++)
            {
                Assert.Equal(RtspMethod.SETUP, setup.RequestLine.Method);
                Assert.Equal($"rtsp://127.0.0.1:5554/live/trackID={track}", setup.RequestLine.Location);
                // Each track has its own pair: 0-1, 2-3, 4-5.
                Assert.Equal($"RTP/AVP/TCP;unicast;interleaved={2 * track}-{2 * track + 1}", Header(setup, "Transport"));
                // The first SETUP has no session yet. Later ones carry the id from the previous
                // reply, without its timeout parameter.
                Assert.Equal(track == 0 ? null : "abc", Header(setup, "Session"));
                // The server may pick other channels: its reply is what counts.
                setup = machine.Answer(setup, "200 OK", "Session: abc;timeout=2", $"Transport: RTP/AVP/TCP;unicast;interleaved={10 + 2 * track}-{11 + 2 * track}");
            }
            // Each track keeps the first channel of the pair the server answered (10, 12 and 14),
            // not the 0, 2 and 4 it asked for.
            Assert.Equal(new[] { 10, 12, 14 }, machine.Info.Tracks.Select(t => t.InterleavedChannel));
            // After the third SETUP reply the handler moves on to PLAY and reports setup
            // completed. The null after the PLAY reply shows that no request follows while
            // streaming.
            Assert.Equal(RtspMethod.PLAY, setup.RequestLine.Method);
            Assert.Equal("setup completed", machine.Events.Take());
            Assert.Null(machine.Answer(setup, "200 OK", "Session: abc"));
            Assert.Equal("streaming", machine.Events.Take());

            // A session timeout of 2 s gives a GET_PARAMETER each second; its reply asks for nothing.
            Assert.True(machine.KeepAlives.TryTake(out RtspRequest keepAlive, 3000));
            Assert.Equal((RtspMethod.GET_PARAMETER, "abc"), (keepAlive.RequestLine.Method, Header(keepAlive, "Session")));
            // The keep-alive came from the event, not from Sent, so it is registered by hand to
            // let its reply be matched.
            machine.Info.AddPendingRequest(keepAlive);
            Assert.Null(machine.Answer(keepAlive, "200 OK"));

            // GetTeardown builds a TEARDOWN for the open session. Its reply yields no further
            // request and raises the teardown event.
            RtspRequest teardown = machine.Handler.GetTeardown();
            Assert.Equal((RtspMethod.TEARDOWN, "abc"), (teardown.RequestLine.Method, Header(teardown, "Session")));
            Assert.Null(machine.Answer(teardown, "200 OK"));
            Assert.Equal("teardown", machine.Events.Take());
            // No keep-alive arrives in 1.5 s, longer than the one-second period, so the timer
            // stopped with the teardown.
            Assert.False(machine.KeepAlives.TryTake(out _, 1500));
        }

        [Fact]
        public void Udp_TheSetupReplysServerPort_IsWhereTheChannelSendsAndListens()
        {
            var machine = new Machine(TransportType.Udp);
            // With OPTIONS left out of the supported methods, the machine starts straight at
            // DESCRIBE.
            machine.Info.SetSupportedMethods(new List<RtspMethod> { RtspMethod.DESCRIBE, RtspMethod.SETUP, RtspMethod.PLAY });
            RtspRequest describe = machine.Start();
            Assert.Equal(RtspMethod.DESCRIBE, describe.RequestLine.Method);
            RtspRequest setup = machine.Answer(describe, "200 OK", Sdp);
            // Over UDP the SETUP offers client ports instead of interleaved channels.
            Assert.StartsWith("RTP/AVP;unicast;client_port=", Header(setup, "Transport"));

            // Only the first SETUP, for the video track, is answered here. The reply's server_port
            // 6000 becomes both the stored video RTP port and the video channel's remote port,
            // while the audio channel keeps 0.
            machine.Answer(setup, "200 OK", "Session: s1", "Transport: RTP/AVP;unicast;client_port=1-2;server_port=6000-6001");
            Assert.Equal(6000, machine.Info.VideoRtpPort);
            Assert.Equal(6000, machine.Handler.RequestFactory.VideoChannel.MediaChannel.RemotePort);
            Assert.Equal(0, machine.Handler.RequestFactory.AudioChannel.MediaChannel.RemotePort);
        }

        [Fact]
        public void Unauthorized_IsAnsweredOnceWithDigestCredentials_ASecondOneIsAnAuthenticationError()
        {
            var machine = new Machine(TransportType.Tcp);
            RtspRequest options = machine.Start();
            Assert.Null(Header(options, "Authorization"));

            // The 401 is met by repeating OPTIONS with a higher CSeq and a Digest Authorization
            // header.
            RtspRequest again = machine.Answer(options, "401 Unauthorized", "WWW-Authenticate: Digest realm=\"cam\", nonce=\"n1\"");
            Assert.Equal(RtspMethod.OPTIONS, again.RequestLine.Method);
            Assert.True(again.Cseq > options.Cseq);
            string authorization = Header(again, "Authorization");
            // The digest response hashes HA1, the nonce and HA2 joined by colons. HA1 hashes user,
            // realm and password; HA2 hashes the method and the configured URL.
            string expected = Md5(Md5("admin:cam:secret") + ":n1:" + Md5("OPTIONS:rtsp://127.0.0.1:5554/live"));
            Assert.StartsWith("Digest ", authorization);
            Assert.Contains($"response=\"{expected}\"", authorization);
            // The flag stays set after the retry, which is why the next request carries
            // credentials too.
            Assert.True(machine.Info.AuthenticationRequired);

            // Every later request carries credentials too.
            RtspRequest describe = machine.Answer(again, "200 OK", "Public: OPTIONS, DESCRIBE");
            Assert.StartsWith("Digest ", Header(describe, "Authorization"));

            // A 401 to a request that already carried credentials is not retried: no request
            // follows, and an Authentication error is raised before the teardown.
            Assert.Null(machine.Answer(describe, "401 Unauthorized", "WWW-Authenticate: Digest realm=\"cam\", nonce=\"n2\""));
            Assert.Equal(new[] { "error Authentication", "teardown" }, machine.Events.Take(2));
        }

        [Fact]
        public void FailingReplies_AreConnectionErrors_AndATeardownWithoutSessionIsDoneAtOnce()
        {
            // A 404 to the first request ends the exchange with a Connection error followed by the
            // teardown.
            var refused = new Machine(TransportType.Tcp);
            Assert.Null(refused.Answer(refused.Start(), "404 Not Found"));
            Assert.Equal(new[] { "error Connection", "teardown" }, refused.Events.Take(2));

            // OPTIONS without DESCRIBE among the methods: nothing to describe.
            var mute = new Machine(TransportType.Tcp);
            Assert.Null(mute.Answer(mute.Start(), "200 OK", "Public: OPTIONS, SETUP"));
            // Only the error is taken here, so the test does not pin whether a teardown follows
            // it.
            Assert.Equal("error Connection", mute.Events.Take());

            // After Start the OPTIONS is pending but no session exists, so GetTeardown returns
            // nothing to send and raises teardown at once.
            var idle = new Machine(TransportType.Tcp);
            idle.Start();
            Assert.Null(idle.Handler.GetTeardown());
            Assert.Equal("teardown", idle.Events.Take());
        }

        [Fact]
        public void IPCamera_AStateHandlerThrowingDuringADisconnect_DoesNotBlockTheNextDisconnect()
        {
            using var server = new CameraServerJobTests.Camera(new CameraServer());
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "user", "any", CameraTransportType.TCP);
            var watch = new CameraClientJobTests.Watch(camera);
            // The handler throws only on the first Disconnected, so the second disconnect runs
            // with a handler that returns normally.
            bool thrown = false;
            camera.CameraStateChanged += (s, e) =>
            {
                if (e.State == CameraState.Disconnected && !thrown)
                {
                    thrown = true;
                    throw new InvalidOperationException("handler failed");
                }
            };

            camera.Start();
            watch.Until(CameraState.Capturing);
            camera.Disconnect();
            watch.Until(CameraState.Disconnected);
            // Waiting until the server has no client keeps the second Start from overlapping the
            // first connection.
            server.WaitForNoClient();

            // The second cycle must reach Capturing and Disconnected again, which fails if the
            // exception left the disconnect path stuck.
            camera.Start();
            watch.Until(CameraState.Capturing);
            camera.Disconnect();
            watch.Until(CameraState.Disconnected);
        }

        [Fact]
        public void IPCamera_StopWhileStreaming_ClosesTheClientsConnection()
        {
            // A server that takes the connection and leaves the OPTIONS unanswered: the camera
            // stays Streaming.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using var camera = new IPCamera($"rtsp://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/live", "user", "any", CameraTransportType.TCP);
                var watch = new CameraClientJobTests.Watch(camera);
                camera.Start();
                using TcpClient client = listener.AcceptTcpClient();
                // The read timeout makes the drain loop below throw, failing the test, if the
                // camera never closes its socket.
                client.ReceiveTimeout = 3000;
                var reader = new StreamReader(client.GetStream());
                Assert.StartsWith("OPTIONS ", reader.ReadLine());

                camera.Stop();
                Assert.Equal(CameraState.Disconnected, watch.Until(CameraState.Disconnected).Last());
                // Without a session nothing more is sent: the connection just closes.
                while (reader.ReadLine() != null)
                {
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void IPCamera_AnUnmatchedErrorWhileRegisteringTheClient_IsAConnectionFailure()
        {
            using var server = new CameraServerJobTests.Camera(new CameraServer());
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "user", "any", CameraTransportType.TCP);
            var watch = new CameraClientJobTests.Watch(camera);
            camera.CameraStateChanged += (s, e) =>
            {
                // Throwing from the Streaming handler happens while the client is being
                // registered. The test expects this to be reported as ConnectionFailure and
                // followed by Disconnected.
                if (e.State == CameraState.Streaming)
                {
                    throw new InvalidOperationException("handler failed");
                }
            };

            camera.Start();
            Assert.True(watch.Errors.TryTake(out IPCameraError error, 5000), "no error");
            Assert.Equal(IPCameraError.ConnectionFailure, error);
            watch.Until(CameraState.Disconnected);
        }

        [Fact]
        public void IPCamera_ASecondStartFailingWithTheSameError_IsReportedAgain()
        {
            // A server that refuses every OPTIONS with 404.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Serves one client at a time until listener.Stop makes AcceptTcpClient throw.
            var refusing = Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        using TcpClient client = listener.AcceptTcpClient();
                        var reader = new StreamReader(client.GetStream());
                        string line, cseq = "";
                        // Reads header lines up to the blank line and keeps the CSeq value, so the
                        // 404 matches the request it answers.
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            cseq = line.StartsWith("CSeq:") ? line.Substring(5).Trim() : cseq;
                        }
                        byte[] reply = System.Text.Encoding.ASCII.GetBytes($"RTSP/1.0 404 Not Found\r\nCSeq: {cseq}\r\n\r\n");
                        client.GetStream().Write(reply, 0, reply.Length);
                        // Drains the connection until the camera closes it, then returns to accept
                        // the next Start.
                        while (reader.ReadLine() != null)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            try
            {
                using var camera = new IPCamera($"rtsp://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/live", "user", "any", CameraTransportType.TCP);
                var watch = new CameraClientJobTests.Watch(camera);
                // The second Start meets the same 404, and its error must be raised again, not
                // dropped as a repeat of the first.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    camera.Start();
                    Assert.True(watch.Errors.TryTake(out IPCameraError error, 5000), $"no error on attempt {attempt + 1}");
                    Assert.Equal(IPCameraError.ConnectionFailure, error);
                    watch.Until(CameraState.Disconnected);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectionString_WithoutHost_NamesNoCamera()
        {
            // A string with credentials but no host gives null instead of a camera.
            Assert.Null(ConnectionParser.ParseToCamera("User=admin;Password=secret;"));
        }

        [Fact]
        public void Grid_CropsThePictureToTheCellsAspect_OrStretchesIt()
        {
            // A 4x2 picture of four colour columns into one 2x2 cell.
            byte[] picture = new byte[] { 10, 10, 10, 20, 20, 20, 30, 30, 30, 40, 40, 40 }.Concat(new byte[] { 10, 10, 10, 20, 20, 20, 30, 30, 30, 40, 40, 40 }).ToArray();
            // Builds a one-cell grid, sends the picture once and returns one byte per output
            // pixel. The result is read right after Send, so DataSent has to fire within that
            // call.
            byte[] Cell(bool crop)
            {
                using var grid = new VideoConcat { GlobalCellResolution = new OzResolution(2, 2), CropPicture = crop };
                var source = new CameraServerJobTests.TestVideoSender();
                VideoData result = null;
                grid.DataSent += (s, e) => result = e;
                grid.AddSource(source);
                grid.Start();
                source.Send(new VideoData(new VideoFormat(VideoType.RAW, new OzResolution(4, 2), OzPixelFormat.BGR24), picture));
                // Every third byte is the first of a BGR24 pixel. All three bytes of each source
                // pixel are equal, so that one byte names the column.
                return result.Data.Where((b, i) => i % 3 == 0).ToArray();
            }

            // Stretching the 4x2 picture into the 2x2 cell gives columns 10 and 30 in each row.
            Assert.Equal(new byte[] { 10, 30, 10, 30 }, Cell(false));
            // Cropping to the cell's square aspect first keeps the middle 2x2 of the picture,
            // columns 20 and 30.
            Assert.Equal(new byte[] { 20, 30, 20, 30 }, Cell(true));
        }
    }
}
