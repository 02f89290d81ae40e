using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Ozeki.Camera;
using Ozeki.Media;
using Ozeki.Tests.Network;
using Xunit;
using static Ozeki.Tests.Camera.CameraServerJobTests;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The camera client jobs against the 005 camera server on 127.0.0.1: an IP camera over TCP
    /// and UDP, a camera streaming MPEG-4, a stored RTSP client, a camera from a connection string
    /// and the split camera.
    /// </summary>
    public class CameraClientJobTests
    {
        /// <summary>Collects a camera's states, errors, pictures and audio.</summary>
        internal sealed class Watch
        {
            public Watch(ICamera camera)
            {
                // Handlers are attached before Connect or Start, so no early state is missed. The
                // collections buffer events that arrive on other threads.
                camera.CameraStateChanged += (s, e) => States.Add(e.State);
                camera.VideoChannel.DataSent += (s, e) => Pictures.Add(e);
                // A camera may have no audio channel.
                camera.AudioChannel?.DataSent += (s, e) => Audio.Add(e);
                if (camera is IIPCamera ip)
                {
                    ip.CameraErrorOccurred += (s, e) => Errors.Add(e.Error);
                }
            }

            public BlockingCollection<CameraState> States { get; } = new BlockingCollection<CameraState>();

            public BlockingCollection<IPCameraError> Errors { get; } = new BlockingCollection<IPCameraError>();

            public BlockingCollection<VideoData> Pictures { get; } = new BlockingCollection<VideoData>();

            public BlockingCollection<AudioData> Audio { get; } = new BlockingCollection<AudioData>();

            /// <summary>Waits for that state; the states seen before it.</summary>
            public List<CameraState> Until(CameraState state, int timeoutMs = 5000)
            {
                var seen = new List<CameraState>();
                // The timeout applies to each state in turn, so the whole wait can exceed it while
                // states keep arriving.
                while (States.TryTake(out CameraState next, timeoutMs))
                {
                    seen.Add(next);
                    if (next == state)
                    {
                        return seen;
                    }
                }
                // The failure lists every state taken, to show where the sequence stopped.
                throw new Xunit.Sdk.XunitException($"No {state} state; seen: {string.Join(", ", seen)}");
            }

            public VideoData NextPicture()
            {
                Assert.True(Pictures.TryTake(out VideoData picture, 5000), "no picture");
                return picture;
            }
        }

        [Theory]
        [InlineData(CameraTransportType.TCP)]
        [InlineData(CameraTransportType.UDP)]
        public void IPCamera_CapturesTheServedPicturesAndTone_ThenStops(CameraTransportType transport)
        {
            using var server = new CameraServerJobTests.Camera(new CameraServer());
            var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "user", "any", transport);
            var watch = new Watch(camera);

            // Connect and Start each run on the thread pool: Start follows the connection.
            camera.Connect();
            // Exactly these two states, in this order, must come before Connected.
            Assert.Equal(new[] { CameraState.Connecting, CameraState.Connected }, watch.Until(CameraState.Connected));
            camera.Start();
            Assert.Equal(new[] { CameraState.Streaming, CameraState.Capturing }, watch.Until(CameraState.Capturing));
            VideoData picture = watch.NextPicture();
            Assert.Equal((VideoType.RAW, Width, Height), (picture.Format.CodecType, picture.Format.Width, picture.Format.Height));
            // Three bytes per pixel. Pixel 7 of the last row starts at byte ((Height - 1) * Width
            // + 7) * 3, and the six bytes checked next are pixels 7 and 8.
            Assert.Equal(Width * Height * 3, picture.Data.Length);
            // The trial's mark: black and white blocks along the bottom rows.
            Assert.Equal(new byte[] { 0, 0, 0, 255, 255, 255 }, picture.Data.Skip(((Height - 1) * Width + 7) * 3).Take(6));
            Assert.True(watch.Audio.TryTake(out AudioData tone, 5000), "no audio");
            // Only odd-indexed bytes are checked; a tone holding only 0 and 255 there fails.
            Assert.Contains(tone.Data.Where((b, i) => i % 2 == 1), b => b != 0 && b != 255);

            camera.Stop();
            Assert.Equal(CameraState.Disconnected, watch.Until(CameraState.Disconnected).Last());
            camera.Disconnect();
            camera.Dispose();
            // Waiting until the server sees the client leave keeps the next test from meeting this
            // session.
            server.WaitForNoClient();
        }

        [Fact]
        public void IPCamera_Mpeg4Stream_GivesRawPicturesOfItsSizeAndRateWithTheTrialMark()
        {
            // An MPEG-4 (MP4V-ES) camera: an RTSP responder whose PLAY starts Debian's ffmpeg
            // sending a 320x240, 10 fps test pattern from its server port to the client's.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick the RTSP port. The media source port comes separately
            // and is advertised as a pair with serverPort + 1.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port, serverPort = Loopback.FreePort();
            Process ffmpeg = null;
            Task responder = Task.Run(() =>
            {
                using TcpClient client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                // Each request gets a 200 OK until TEARDOWN, which ends the task.
                for (string method = null, clientPort = null; method != "TEARDOWN";)
                {
                    var request = new List<string>();
                    // Headers end at the empty line; a null line at end of stream also ends the
                    // loop.
                    for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    {
                        request.Add(line);
                    }
                    // First throws when the header is absent, which faults the responder.
                    string Header(string name) => request.First(h => h.StartsWith(name + ":")).Substring(name.Length + 1).Trim();
                    method = request[0].Split(' ')[0];
                    string extra = string.Empty, body = string.Empty;
                    switch (method)
                    {
                        case "OPTIONS":
                            extra = "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n";
                            break;
                        case "DESCRIBE":
                            body = "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=MPEG-4\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n" +
                                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1\r\na=control:trackID=0\r\n";
                            // The SDP is ASCII, so its character count equals its byte count.
                            extra = $"Content-Type: application/sdp\r\nContent-Length: {body.Length}\r\n";
                            break;
                        case "SETUP":
                            clientPort = Regex.Match(Header("Transport"), @"client_port=(\d+)").Groups[1].Value;
                            // The client's own Transport is echoed, with the server ports
                            // appended.
                            extra = $"Session: 12345678\r\nTransport: {Header("Transport")};server_port={serverPort}-{serverPort + 1}\r\n";
                            break;
                        case "PLAY":
                            // -re sends in real time and -t 30 bounds the run. localrtpport makes
                            // the packets leave from the advertised server port.
                            ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -re -f lavfi -i testsrc=size=320x240:rate=10 -t 30 -c:v mpeg4 " +
                                $"-f rtp rtp://127.0.0.1:{clientPort}?localrtpport={serverPort}") { RedirectStandardOutput = true });
                            break;
                    }
                    writer.Write($"RTSP/1.0 200 OK\r\nCSeq: {Header("CSeq")}\r\n{extra}\r\n{body}");
                }
            });
            try
            {
                using var camera = new IPCamera($"rtsp://127.0.0.1:{port}/mpeg4", "user", "any", CameraTransportType.UDP);
                var watch = new Watch(camera);
                camera.Connect();
                watch.Until(CameraState.Connected);
                camera.Start();
                watch.Until(CameraState.Capturing);

                VideoData picture = watch.NextPicture();
                Assert.Equal((VideoType.RAW, 320, 240, 10.0), (picture.Format.CodecType, picture.Format.Width, picture.Format.Height, picture.Format.MaxFramerate));
                Assert.Equal(320 * 240 * 3, picture.Data.Length);
                // The trial's mark: black and white blocks along the bottom rows.
                Assert.Equal(new byte[] { 0, 0, 0, 255, 255, 255 }, picture.Data.Skip((239 * 320 + 7) * 3).Take(6));

                camera.Stop();
                watch.Until(CameraState.Disconnected);
                // The responder only finishes on TEARDOWN, so this checks that Stop sent one.
                Assert.True(responder.Wait(5000), "no TEARDOWN");
            }
            finally
            {
                // Stopping the listener also ends a pending AcceptTcpClient if no client ever
                // came.
                listener.Stop();
                if (ffmpeg != null)
                {
                    // The process is killed so that nothing keeps streaming after the test.
                    Process.GetProcessById(ffmpeg.Id).Kill();
                    ffmpeg.WaitForExit();
                }
            }
        }

        [Fact]
        public void IPCamera_WrongPassword_EndsInTheAuthenticationError()
        {
            using var server = new CameraServerJobTests.Camera(new PasswordServer("secret"));
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "admin", "wrong", CameraTransportType.TCP);
            var watch = new Watch(camera);

            // Start alone runs the whole handshake, with no Connect first.
            camera.Start();
            Assert.True(watch.Errors.TryTake(out IPCameraError error, 5000));
            Assert.Equal(IPCameraError.AuthenticationFailure, error);
            watch.Until(CameraState.Disconnected);
        }

        [Fact]
        public void IPCamera_ServerGoesAway_RaisesConnectionLost()
        {
            // No using: the server is disposed mid-test to cut the stream.
            var server = new CameraServerJobTests.Camera(new PasswordServer("secret"));
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "admin", "secret", CameraTransportType.TCP);
            // A short timeout lets the loss be reported within the 5000 ms wait.
            camera.ConnectionLostTimeout = 1;
            var watch = new Watch(camera);
            camera.Start();
            watch.Until(CameraState.Capturing);

            server.Dispose();
            Assert.True(watch.Errors.TryTake(out IPCameraError error, 5000));
            Assert.Equal(IPCameraError.ConnectionLost, error);
            watch.Until(CameraState.Disconnected);
        }
    
        [Fact]
        public void RegisteredClientInfo_ConnectsWithoutAskingForTheMethods()
        {
            using var server = new CameraServerJobTests.Camera(new CameraServer());
            string url = $"rtsp://127.0.0.1:{server.Port}/live";
            RtspClientInfo learned = null;
            using (var first = new IPCamera(url, "user", "any", CameraTransportType.TCP))
            {
                var watch = new Watch(first);
                first.SetupCompleted += (s, e) => learned = e.Item;
                first.Start();
                watch.Until(CameraState.Capturing);
                // The first run learns the methods from the OPTIONS reply.
                Assert.Contains(first.Log.Rtsp.GetHeads(), head => head.Message.Contains("Public:"));
                first.Stop();
                watch.Until(CameraState.Disconnected);
            }
            server.WaitForNoClient();

            // The stored description, as a program would keep it, registered as a new run would
            // (the first client leaves the factory's list first).
            Assert.True(RtspClientFactory.RemoveClient(new RtspConfig(url, new System.Net.NetworkCredential("user", "any"), Ozeki.Network.TransportType.Tcp)));
            // Serialising and reading back checks that the learned description survives being
            // stored.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(RtspClientInfo));
            var stored = new MemoryStream();
            serializer.WriteObject(stored, learned);
            // Rewind before reading the stored copy.
            stored.Position = 0;
            Assert.True(RtspClientFactory.RegisterClient((RtspClientInfo)serializer.ReadObject(stored)));

            using var second = new IPCamera(url, "user", "any", CameraTransportType.TCP);
            var secondWatch = new Watch(second);
            second.Start();
            secondWatch.Until(CameraState.Capturing);
            Assert.Contains(second.Log.Rtsp.GetHeads(), head => head.Message.Contains("application/sdp"));
            // With the methods already known, the second run skips OPTIONS and starts at DESCRIBE.
            Assert.DoesNotContain(second.Log.Rtsp.GetHeads(), head => head.Message.Contains("Public:"));
            secondWatch.NextPicture();
        }

        [Fact]
        public void OzekiCamera_OpensTheIPCameraOfTheConnectionString_AndForwardsItsState()
        {
            using var server = new CameraServerJobTests.Camera(new PasswordServer("secret"));
            using var camera = new OzekiCamera($"Host=rtsp://127.0.0.1:{server.Port}/live;User=admin;Password=secret;Transport=TCP");
            var watch = new Watch(camera);
            var senders = new BlockingCollection<object>();
            // The sender must be the OzekiCamera itself, not the camera it wraps.
            camera.CameraStateChanged += (s, e) => senders.Add(s);

            Assert.Equal(CameraType.RTSP, camera.Type);
            camera.Start();
            watch.Until(CameraState.Capturing);
            Assert.Same(camera, senders.Take());
            Assert.Equal(Width, watch.NextPicture().Format.Width);
        }

        [Fact]
        public void SplitCamera_TwoCamerasInOneRow_GivesGridPicturesHoldingBoth()
        {
            using var leftServer = new CameraServerJobTests.Camera(new CameraServer());
            using var rightServer = new CameraServerJobTests.Camera(new CameraServer());
            using var left = new IPCamera($"rtsp://127.0.0.1:{leftServer.Port}/live", "user", "any", CameraTransportType.TCP);
            using var right = new IPCamera($"rtsp://127.0.0.1:{rightServer.Port}/live", "user", "any", CameraTransportType.UDP);
            var cameras = new List<KeyValuePair<ICamera, IVideoSender>>
            {
                new KeyValuePair<ICamera, IVideoSender>(left, left.VideoChannel),
                new KeyValuePair<ICamera, IVideoSender>(right, right.VideoChannel),
            };
            // One row of two columns, each cell Width x Height.
            using var split = new SplitCamera(new SplitCameraSettings(cameras, 2 * Width, Height, rows: 1, columns: 2));
            var grids = new BlockingCollection<VideoData>();
            split.VideoChannel.DataSent += (s, e) => grids.Add(e);

            // The grid takes a camera's pictures once the camera reports Connected.
            split.Connect();
            split.Start();
            left.Start();
            right.Start();

            Assert.Equal(new OzResolution(2 * Width, Height).ToString(), split.Resolution.ToString());
            VideoData grid;
            do
            {
                Assert.True(grids.TryTake(out grid, 5000), "no grid picture holding both cameras");
                Assert.Equal((2 * Width, Height), (grid.Format.Width, grid.Format.Height));
            }
            while (Pixel(grid, Width / 4) == 0 || Pixel(grid, Width + Width / 4) == 0);
        }

        [Fact]
        public void SplitCamera_ACameraConnectingAfterConnect_StartsTheGrid_DisconnectKeepsTheSettingsCameras()
        {
            using var server = new CameraServerJobTests.Camera(new CameraServer());
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "user", "any", CameraTransportType.TCP);
            var cameras = new List<KeyValuePair<ICamera, IVideoSender>> { new KeyValuePair<ICamera, IVideoSender>(camera, camera.VideoChannel) };
            using var split = new SplitCamera(new SplitCameraSettings(cameras, Width, Height));
            var grids = new BlockingCollection<VideoData>();
            split.VideoChannel.DataSent += (s, e) => grids.Add(e);

            // The grid is not started by hand: the camera reporting Connected starts it.
            split.Connect();
            camera.Start();
            Assert.True(grids.TryTake(out _, 5000), "no grid picture");

            split.Disconnect();
            // Disconnect must not empty the list given in the settings.
            Assert.Single(cameras);
        }
    }
}
