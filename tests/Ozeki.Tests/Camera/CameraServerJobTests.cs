using System.Collections.Concurrent;
using System.Diagnostics;
using Ozeki.Camera;
using Ozeki.Media;
using Ozeki.Tests.Network;
using Xunit;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The camera server job: a server on 127.0.0.1 streams H.264 frames the 005 encoder made and
    /// a G.711 tone; Debian's ffprobe and ffmpeg, as RTSP clients, read the description and decode
    /// the frames over TCP and over UDP; with a password set, a wrong one gets 401.
    /// </summary>
    public class CameraServerJobTests
    {
        internal const int Width = 176, Height = 144;

        /// <summary>The red byte of a pixel in the middle row of a grid picture.</summary>
        internal static byte Pixel(VideoData grid, int x) => grid.Data[(Height / 2 * grid.Format.Width + x) * 3 + 2];

        /// <summary>
        /// A camera server with a video sender fed H.264 frames (25 a second, a key frame each
        /// twelfth) and an audio sender fed a 440 Hz tone; every client is joined to both streams
        /// while connected.
        /// </summary>
        internal sealed class Camera : IDisposable
        {
            private readonly CancellationTokenSource _stop = new CancellationTokenSource();

            public Camera(CameraServer server)
            {
                Server = server;
                Port = Loopback.FreePort();
                var video = new TestVideoSender();
                var audio = new TestAudioSender();
                Server.VideoSender = video;
                Server.AudioSender = audio;
                Server.ClientConnected += (s, e) =>
                {
                    Server.ConnectClientToVideoStream(e.Client);
                    Server.ConnectClientToAudioStream(e.Client);
                };
                Server.ClientDisconnected += (s, e) =>
                {
                    Server.DisconnectClientFromVideoStream(e.Client);
                    Server.DisconnectClientFromAudioStream(e.Client);
                };
                Server.ClientCountChanged += (s, e) => ClientCounts.Add(Server.ConnectedClients.Count);
                Assert.True(Server.Start());
                Assert.True(Server.SetListenAddress("127.0.0.1", Port));
                List<byte[]> frames = Frames(12);
                byte[] tone = Samples.Tone(8000, 440, 0.04);
                Task.Run(async () =>
                {
                    var clock = Stopwatch.StartNew();
                    for (int i = 0; !_stop.IsCancellationRequested; i++)
                    {
                        video.Send(new VideoData(new VideoFormat(VideoType.H264, new OzResolution(Width, Height), OzPixelFormat.BGR24), frames[i % frames.Count], clock.ElapsedMilliseconds));
                        audio.Send(new AudioData(new AudioFormat(), tone));
                        await Task.Delay(40);
                    }
                });
            }

            public CameraServer Server { get; }

            public int Port { get; }

            public BlockingCollection<int> ClientCounts { get; } = new BlockingCollection<int>();

            public string Url(string user = "user", string password = "any") => $"rtsp://{user}:{password}@127.0.0.1:{Port}/live";

            /// <summary>Waits until no client is connected (the trial takes one at a time).</summary>
            public void WaitForNoClient()
            {
                var clock = Stopwatch.StartNew();
                while (Server.ConnectedClients.Count > 0 && clock.ElapsedMilliseconds < 3000)
                {
                    Thread.Sleep(20);
                }
                Assert.Empty(Server.ConnectedClients);
            }

            public void Dispose()
            {
                _stop.Cancel();
                Server.Stop();
            }
        }

        internal sealed class TestVideoSender : IVideoSender
        {
            public event EventHandler<VideoData> DataSent;

            public void Send(VideoData data) => DataSent?.Invoke(this, data);
        }

        private sealed class TestAudioSender : IAudioSender
        {
            public event EventHandler<AudioData> DataSent;

            public AudioFormat GetAudioFormat() => new AudioFormat();

            public void Send(AudioData data) => DataSent?.Invoke(this, data);
        }

        /// <summary>H.264 access units of a picture whose halves swap colours each frame.</summary>
        private static List<byte[]> Frames(int count)
        {
            var res = new OzResolution(Width, Height);
            using IVideoEncoder encoder = new CodecFactory().CreateVideoEncoder(new H264VideoFormat(10, res, 66, 30));
            byte[] blueRed = Samples.Picture(Width, Height, (200, 40, 40), (40, 40, 200));
            byte[] redBlue = Samples.Picture(Width, Height, (40, 40, 200), (200, 40, 40));
            var frames = new List<byte[]>();
            for (int i = 0; frames.Count < count; i++)
            {
                VideoData coded = encoder.Encode(new VideoData(new VideoFormat(VideoType.RAW, res, OzPixelFormat.BGR24), i % 2 == 0 ? blueRed : redBlue, i));
                if (coded != null && coded.Data.Length > 0)
                {
                    frames.Add(coded.Data);
                }
            }
            return frames;
        }

        /// <summary>
        /// Runs a Debian tool on its arguments (killed by its process id after the timeout); its
        /// exit code, standard output bytes and standard error.
        /// </summary>
        internal static (int Exit, byte[] Output, string Error) Run(string tool, string arguments, int timeoutMs = 10000)
        {
            var info = new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using Process process = Process.Start(info);
            var output = new MemoryStream();
            Task copy = process.StandardOutput.BaseStream.CopyToAsync(output);
            Task<string> error = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(timeoutMs))
            {
                Process.GetProcessById(process.Id).Kill();
                process.WaitForExit();
            }
            copy.Wait();
            return (process.ExitCode, output.ToArray(), error.Result);
        }

        [Fact]
        public void FfprobeAndFfmpeg_ReadTheStreamOverTcpAndUdp_UntilTheServerStops()
        {
            var server = new CameraServer();
            var connected = new BlockingCollection<ICameraClient>();
            var disconnected = new BlockingCollection<ICameraClient>();
            server.ClientConnected += (s, e) => connected.Add(e.Client);
            server.ClientDisconnected += (s, e) => disconnected.Add(e.Client);
            using var camera = new Camera(server);

            // The description: H.264 video of the frames' size and G.711 audio.
            var probe = Run("ffprobe", "-v error -rtsp_transport tcp -show_entries stream=codec_name,width,height -of csv=p=0 " + camera.Url());
            Assert.True(probe.Exit == 0, probe.Error);
            Assert.Equal(new[] { $"h264,{Width},{Height}", "pcm_mulaw" }, System.Text.Encoding.ASCII.GetString(probe.Output).Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim(',')).ToArray());
            Assert.True(connected.TryTake(out ICameraClient client, 1000));
            Assert.True(disconnected.TryTake(out ICameraClient gone, 3000));
            Assert.Same(client, gone);
            Assert.Equal(new[] { 1, 0 }, camera.ClientCounts.Take(2).ToArray());

            // Decoded frames of the right size, interleaved in the RTSP connection and on UDP ports.
            foreach (string transport in new[] { "tcp", "udp" })
            {
                camera.WaitForNoClient();
                var decode = Run("ffmpeg", $"-v error -rtsp_transport {transport} -i {camera.Url()} -map 0:v -frames:v 3 -f rawvideo -pix_fmt gray -");
                Assert.True(decode.Exit == 0, transport + ": " + decode.Error);
                Assert.Equal(3 * Width * Height, decode.Output.Length);
                // The left half of the first frame is bluish-red or reddish-blue, not black.
                Assert.InRange(decode.Output[Height / 2 * Width + 20], 40, 200);
            }

            // A stopped server refuses every request.
            camera.WaitForNoClient();
            Assert.True(server.Stop());
            var refused = Run("ffprobe", "-v error -rtsp_transport tcp " + camera.Url());
            Assert.NotEqual(0, refused.Exit);
            Assert.Contains("401", refused.Error);
        }

        /// <summary>A server that lets in the user admin with the password given.</summary>
        internal sealed class PasswordServer : CameraServer
        {
            private readonly string _password;

            public PasswordServer(string password) => _password = password;

            protected override bool OnAuthenticationRequested(BaseAuthenticationInfo info, ICameraClient client)
            {
                return info.AuthName == "admin" && CheckPassword(info, _password);
            }
        }

        [Fact]
        public void WithAPasswordSet_TheRightOneGetsTheStream_AWrongOneGets401()
        {
            using var camera = new Camera(new PasswordServer("secret"));
            var right = Run("ffprobe", "-v error -rtsp_transport tcp -show_entries stream=codec_name -of csv=p=0 " + camera.Url("admin", "secret"));
            Assert.True(right.Exit == 0, right.Error);
            Assert.StartsWith("h264", System.Text.Encoding.ASCII.GetString(right.Output));

            camera.WaitForNoClient();
            var wrong = Run("ffprobe", "-v error -rtsp_transport tcp " + camera.Url("admin", "wrong"));
            Assert.NotEqual(0, wrong.Exit);
            Assert.Contains("401", wrong.Error);
        }
    }
}
