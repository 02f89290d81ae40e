/*
 * Checks three camera facts on real objects: the codec factory refuses a G.729 encoder by throwing
 * instead of returning null, the MPEG-4 decoder reads size and frame rate from a frame an
 * AvVideoCoder encoded, and a split camera puts each camera's pictures in the cell of its place in
 * the pair list. The split test runs the local RTSP server from CameraServerJobTests and uses its
 * Width, Height and Pixel through the static import.
 */
using System.Collections.Concurrent;
using Ozeki.Camera;
using Ozeki.Common;
using Ozeki.Media;
using Xunit;
using static Ozeki.Tests.Camera.CameraServerJobTests;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// G.729 behind the trial licence, the MPEG-4 decoder's stream facts and the split camera's
    /// cell of each camera.
    /// </summary>
    [Collection("Camera resources")]
    public class CameraStreamFactsTests
    {
        [Fact]
        public void G729_IsRefusedInTheTrial_AsACodecThatCannotStart()
        {
            var format = new AudioFormat(8000, 1, 16, 20) { AudioCodecType = AudioType.G729 };
            // The factory returns null for formats it has no codec for, but here the creation
            // itself throws.
            var refusal = Assert.Throws<VoIPException>(() => new CodecFactory().CreateAudioEncoder(format));
            Assert.Equal((int)VoIPError.INIT_CODEC_ERROR, refusal.ErrorCode);
        }

        [Fact]
        public void Mpeg4Decoder_ReportsTheStreamsSizeAndFrameRate()
        {
            using var mpeg4 = new AvVideoCoder("mpeg4", true);
            using var decoder = new MPEG4Decoder();
            // The third argument, 10, is the rate CurrentFramerate is expected to report after
            // decoding.
            mpeg4.SetFormat(176, 144, 10, 400000);
            Assert.True(mpeg4.Open());
            byte[] frame = mpeg4.Encode(Samples.Picture(176, 144, (200, 40, 40), (40, 40, 200)), out long _);

            // Init reads the stream facts from the first encoded frame, before any Decode call.
            VideoStreamInfo info = decoder.Init(frame);
            Assert.Equal((176, 144), (info.Width, info.Height));
            Assert.NotNull(decoder.Decode(frame));
            Assert.Equal(10, decoder.CurrentFramerate);
        }

        [Fact]
        public void SplitCamera_PutsACameraInItsPairsCell_WhicheverConnectsFirst()
        {
            using var server = new CameraServerJobTests.Camera(new CameraServer());
            using var first = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "user", "any", CameraTransportType.TCP);
            using var second = new IPCamera($"rtsp://127.0.0.1:{server.Port}/live", "user", "any", CameraTransportType.TCP);
            // The list order sets the cells: the first pair gets the left cell and the second pair
            // the right one.
            var cameras = new List<KeyValuePair<ICamera, IVideoSender>>
            {
                new KeyValuePair<ICamera, IVideoSender>(first, first.VideoChannel),
                new KeyValuePair<ICamera, IVideoSender>(second, second.VideoChannel),
            };
            // Two columns across 2 * Width give each cell a width of Width.
            using var split = new SplitCamera(new SplitCameraSettings(cameras, 2 * Width, Height, rows: 1, columns: 2));
            // The blocking collection lets the test thread wait for grid pictures raised on other
            // threads.
            var grids = new BlockingCollection<VideoData>();
            split.VideoChannel.DataSent += (s, e) => grids.Add(e);

            // Only the second pair's camera connects: its pictures fill the second cell, the first stays black.
            split.Connect();
            split.Start();
            second.Start();
            VideoData grid = null;
            // The first grids may be all black until the second camera's picture arrives, so up to
            // 50 grids are read, waiting at most 5 s for each, until the point a quarter into the
            // right cell is lit.
            for (int i = 0; i < 50 && (grid == null || Pixel(grid, Width + Width / 4) == 0); i++)
            {
                Assert.True(grids.TryTake(out grid, 5000), "no grid picture");
            }
            Assert.NotEqual(0, Pixel(grid, Width + Width / 4));
            // The point a quarter into the left cell stays black, because the first camera never
            // starts.
            Assert.Equal(0, Pixel(grid, Width / 4));
        }
    }
}
