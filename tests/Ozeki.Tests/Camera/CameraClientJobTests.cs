using System.Collections.Concurrent;
using Ozeki.Camera;
using Ozeki.Media;
using Xunit;
using static Ozeki.Tests.Camera.CameraServerJobTests;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The camera client jobs against the 005 camera server on 127.0.0.1: an IP camera over TCP
    /// and UDP, a stored RTSP client, a camera from a connection string and the split camera.
    /// </summary>
    public class CameraClientJobTests
    {
        /// <summary>Collects a camera's states, errors, pictures and audio.</summary>
        internal sealed class Watch
        {
            public Watch(ICamera camera)
            {
                camera.CameraStateChanged += (s, e) => States.Add(e.State);
                camera.VideoChannel.DataSent += (s, e) => Pictures.Add(e);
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
                while (States.TryTake(out CameraState next, timeoutMs))
                {
                    seen.Add(next);
                    if (next == state)
                    {
                        return seen;
                    }
                }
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
            Assert.Equal(new[] { CameraState.Connecting, CameraState.Connected }, watch.Until(CameraState.Connected));
            camera.Start();
            Assert.Equal(new[] { CameraState.Streaming, CameraState.Capturing }, watch.Until(CameraState.Capturing));
            VideoData picture = watch.NextPicture();
            Assert.Equal((VideoType.RAW, Width, Height), (picture.Format.CodecType, picture.Format.Width, picture.Format.Height));
            Assert.Equal(Width * Height * 3, picture.Data.Length);
            Assert.True(watch.Audio.TryTake(out AudioData tone, 5000), "no audio");
            Assert.Contains(tone.Data.Where((b, i) => i % 2 == 1), b => b != 0 && b != 255);

            camera.Stop();
            Assert.Equal(CameraState.Disconnected, watch.Until(CameraState.Disconnected).Last());
            camera.Disconnect();
            camera.Dispose();
            server.WaitForNoClient();
        }

        [Fact]
        public void IPCamera_WrongPassword_EndsInTheAuthenticationError()
        {
            using var server = new CameraServerJobTests.Camera(new PasswordServer("secret"));
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "admin", "wrong", CameraTransportType.TCP);
            var watch = new Watch(camera);

            camera.Start();
            Assert.True(watch.Errors.TryTake(out IPCameraError error, 5000));
            Assert.Equal(IPCameraError.AuthenticationFailure, error);
            watch.Until(CameraState.Disconnected);
        }

        [Fact]
        public void IPCamera_ServerGoesAway_RaisesConnectionLost()
        {
            var server = new CameraServerJobTests.Camera(new CameraServer());
            using var camera = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "admin", "secret", CameraTransportType.TCP);
            camera.ConnectionLostTimeout = 1;
            var watch = new Watch(camera);
            camera.Start();
            watch.Until(CameraState.Capturing);

            server.Dispose();
            Assert.True(watch.Errors.TryTake(out IPCameraError error, 5000));
            Assert.Equal(IPCameraError.ConnectionLost, error);
            watch.Until(CameraState.Disconnected);
        }
    }
}
