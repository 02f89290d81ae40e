/*
 * Runs the media components end to end on generated signals and checks what comes out. Each audio
 * codec encodes and decodes a tone, and an ffmpeg-made AAC stream and a hand-built 60 ms Opus
 * packet are decoded. Video encoders feed their decoders, and the voice detectors, echo filter and
 * enhancer process speech. The WebM writer's output is read back with ffprobe, and the image
 * helper, resource unpacking, camera log and RTSP log codes are checked. Test signals come from
 * the Samples helper, and external tools run through CameraServerJobTests.Run, whose Output holds
 * the tool's standard output.
 */
using System.Drawing;
using Ozeki.Camera;
using Ozeki.Common;
using Ozeki.Media;
using Xunit;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The jobs of 005: codecs, video codecs, voice detection, echo filter and enhancer, WebM writer,
    /// image helper and resources, camera logs. The camera test classes share one collection: the
    /// resource unpacking rewrites the Opus library other tests load.
    /// </summary>
    [Collection("Camera resources")]
    public class CameraJobTests
    {
        /// <summary>
        /// Each row gives codec, sampling rate, packet time in ms and the rate the decoded PCM is
        /// measured at. G.723 is the one row with 30 ms frames.
        /// </summary>
        public static IEnumerable<object[]> AudioCodecs => new List<object[]>
        {
            new object[] { AudioType.PCMU_ULaw, 8000, 20, 8000 },
            new object[] { AudioType.PCMA_ALaw, 8000, 20, 8000 },
            new object[] { AudioType.GSM, 8000, 20, 8000 },
            new object[] { AudioType.G722, 16000, 20, 16000 },
            new object[] { AudioType.iLBC, 8000, 20, 8000 },
            new object[] { AudioType.G728, 8000, 20, 8000 },
            new object[] { AudioType.NARROWBAND_SPEEX, 8000, 20, 8000 },
            new object[] { AudioType.WIDEBAND_SPEEX, 16000, 20, 16000 },
            new object[] { AudioType.G723, 8000, 30, 8000 },
            new object[] { AudioType.L16, 8000, 20, 8000 },
            new object[] { AudioType.G726_16, 8000, 20, 8000 },
            new object[] { AudioType.G726_40, 8000, 20, 8000 },
            new object[] { AudioType.OPUS, 48000, 20, 48000 },
        };

        [Theory]
        [MemberData(nameof(AudioCodecs))]
        public void CodecFactory_EncodesAndDecodesATone(AudioType type, int rate, int ptime, int decodedRate)
        {
            // Opus is given a 32 kbit/s bitrate, and every other codec gets 0.
            var format = new AudioFormat(rate, 1, 16, ptime) { AudioCodecType = type, AudioCodecBitrate = type == AudioType.OPUS ? 32000 : 0 };
            var factory = new CodecFactory();
            using IAudioEncoder encoder = factory.CreateAudioEncoder(format);
            using IAudioDecoder decoder = factory.CreateAudioDecoder(format);
            byte[] tone = Samples.Tone(rate, 440, 1.0);

            var decoded = new List<byte>();
            // Frame size in bytes is rate times ptime over 1000, times two bytes a sample. So 8000
            // Hz at 20 ms gives 320 bytes, G.723 at 30 ms gives 480, and Opus at 48000 Hz gives
            // 1920.
            foreach (byte[] frame in Samples.Frames(tone, rate * ptime / 1000 * 2))
            {
                byte[] coded = encoder.Encode(frame);
                // An encoder may return nothing while it buffers, so only non-empty packets are
                // checked and decoded.
                if (coded != null && coded.Length > 0)
                {
                    // L16 is plain 16-bit PCM, so it alone may give a packet as large as its
                    // input.
                    Assert.True(coded.Length < frame.Length || type == AudioType.L16, type + " did not compress");
                    decoded.AddRange(decoder.Decode(coded) ?? new byte[0]);
                }
            }

            double seconds = decoded.Count / 2.0 / decodedRate;
            // The one-second tone may come back shorter because of buffering, so anything from
            // 0.45 s is accepted. The pitch must still land near 440 Hz.
            Assert.InRange(seconds, 0.45, 1.01);
            Assert.InRange(Samples.Frequency(decoded.ToArray(), decodedRate), 400, 480);
        }

        [Fact]
        public void CodecFactory_DecodesAnAacToneMadeByFfmpeg()
        {
            // ffmpeg writes ADTS to standard output, so each AAC frame carries its own header.
            byte[] stream = CameraServerJobTests.Run("ffmpeg", "-v error -f lavfi -i sine=frequency=440:duration=1:sample_rate=16000 -c:a aac -b:a 48k -f adts -").Output;

            // AAC-LC, 16 kHz, mono: AudioSpecificConfig 0x1408.
            var format = new AudioFormat(16000, 1, 16) { AudioCodecType = AudioType.MPEG4_AAC, mpeg4_aac_conf = "1408" };
            using IAudioDecoder decoder = new CodecFactory().CreateAudioDecoder(format);
            var decoded = new List<byte>();
            // The loop takes seven-byte headers. The 13-bit frame length is built from the low two
            // bits of byte 3, all of byte 4 and the top three bits of byte 5, and it counts the
            // header too, so the decoder gets only the bytes between.
            for (int at = 0; at + 7 <= stream.Length;)
            {
                int length = (stream[at + 3] & 3) << 11 | stream[at + 4] << 3 | stream[at + 5] >> 5;
                decoded.AddRange(decoder.Decode(stream[(at + 7)..(at + length)]));
                at += length;
            }
            Assert.InRange(decoded.Count / 2.0 / 16000, 0.9, 1.1);
            Assert.InRange(Samples.Frequency(decoded.ToArray(), 16000), 400, 480);
        }

        [Fact]
        public void OpusCodec_DecodesAPacketOfSixtyMilliseconds()
        {
            // Three 20 ms CBR frames of one configuration make one 60 ms packet (RFC 6716, code 3).
            using var opus = new OpusCodec(64000, 1, 48000, cbr: true);
            // 1920 bytes are 960 samples, 20 ms at 48 kHz. The first five frames are skipped and
            // the next three taken, and those must share their first (TOC) byte.
            byte[][] frames = Samples.Frames(Samples.Tone(48000, 440, 0.2), 1920).Select(opus.Encode).Skip(5).Take(3).ToArray();
            Assert.All(frames, f => Assert.Equal(frames[0][0], f[0]));
            // The shared TOC byte with its low two bits set to 3, then a count byte of 3, heads
            // one packet of three equal-size frames. Each frame is copied without its own TOC
            // byte.
            byte[] packet = [(byte)(frames[0][0] | 3), 3, .. frames[0][1..], .. frames[1][1..], .. frames[2][1..]];
            // 60 ms at 48 kHz is 2880 samples, which is 5760 bytes of 16-bit PCM.
            Assert.Equal(2880 * 2, opus.Decode(packet)?.Length);
        }

        [Fact]
        public void VideoCodecs_EncodeFramesTheDecodersTurnBackIntoPicturesOfTheSameSize()
        {
            var factory = new CodecFactory();
            var res = new OzResolution(176, 144);
            byte[] blueRed = Samples.Picture(176, 144, (200, 40, 40), (40, 40, 200));
            foreach (VideoFormat format in new[] { new H264VideoFormat(10, res, 66, 30), new VideoFormat(VideoType.H263, 10, res, OzPixelFormat.BGR24) })
            {
                using IVideoEncoder encoder = factory.CreateVideoEncoder(format);
                using IVideoDecoder decoder = factory.CreateVideoDecoder(format.CodecType);
                if (format.CodecType == VideoType.H263)
                {
                    // The factory opens only the H.264 encoder; an H.263 one is opened by its user.
                    Assert.True(encoder.Init(res, 10, 300000));
                }
                VideoData picture = null;
                // A decoder may need more than one frame before it yields a picture, so up to five
                // frames are encoded.
                for (int i = 0; i < 5 && picture == null; i++)
                {
                    VideoData coded = encoder.Encode(new VideoData(new VideoFormat(VideoType.RAW, res, OzPixelFormat.BGR24), blueRed, i));
                    Assert.NotNull(coded);
                    // Each coded frame must be under a tenth of the 76032-byte raw 176x144 BGR24
                    // picture.
                    Assert.True(coded.Data.Length < blueRed.Length / 10);
                    picture = decoder.Decode(coded);
                }
                Assert.NotNull(picture);
                Assert.Equal((176, 144), (picture.Format.Width, picture.Format.Height));
                var left = Samples.Mean(picture.Data, 176, 8, 8, 64, 128);
                // The colour check catches a picture of the right size whose channels came back
                // swapped or washed out.
                Assert.True(left.B > 150 && left.R < 90, format.CodecType + " lost the colours");
            }

            // An MPEG-4 part 2 stream made by libavcodec decodes; VP8 frames come out of the VP8 encoder.
            using (var mpeg4 = new AvVideoCoder("mpeg4", true))
            using (var decoder = new MPEG4Decoder())
            {
                mpeg4.SetFormat(176, 144, 10, 400000);
                Assert.True(mpeg4.Open());
                // One frame is encoded and decoded, and the decoder's output must be BGR24 at the
                // encoded size.
                byte[] picture = decoder.Decode(mpeg4.Encode(blueRed, out long _));
                Assert.Equal((176, 144, 176 * 144 * 3), (decoder.CurrentWidth, decoder.CurrentHeight, picture.Length));
            }
            using (var vp8 = new VP8Encoder())
            {
                Assert.True(vp8.Init(res, 10, 300000));
                VideoData frame = vp8.Encode(new VideoData(new VideoFormat(VideoType.RAW, res, OzPixelFormat.BGR24), blueRed, 7));
                // Bit 0 of a VP8 frame's first byte is 0 for a key frame, which the first encoded
                // frame must be. The input timestamp 7 must pass through unchanged.
                Assert.Equal(0, frame.Data[0] & 1);
                Assert.Equal(7, frame.Timestamp);
            }
        }

        [Fact]
        public void VoiceDetectors_ReportVoiceOnABurstAndItsEndOnSilence()
        {
            byte[] speech = Samples.Speech(8000, 2.0);
            // Two seconds of zero samples at 8 kHz and 16 bits: 32000 bytes.
            byte[] silence = new byte[2 * 8000 * 2];
            using (var native = new VADDetector())
            {
                // 320-byte frames are 20 ms at 8 kHz. The native detector must start voice
                // somewhere in the speech and report its end on the last silent frame.
                var onSpeech = Samples.Frames(speech, 320).Select(native.DetectVoice).ToList();
                var onSilence = Samples.Frames(silence, 320).Select(native.DetectVoice).ToList();
                Assert.Contains(VADStatus.VoiceStarted, onSpeech);
                Assert.Equal(VADStatus.VoiceEnded, onSilence.Last());
            }
            using (var managed = new ManagedVADDetector())
            {
                // The managed detector is checked only on its last status for each signal.
                Assert.Equal(VADStatus.VoiceStarted, Samples.Frames(speech, 320).Select(managed.DetectVoice).ToList().Last());
                Assert.Equal(VADStatus.VoiceEnded, Samples.Frames(silence, 320).Select(managed.DetectVoice).ToList().Last());
            }
        }

        [Fact]
        public void EchoFilter_RemovesMostOfTheDelayedSpeakerSignalFromTheMicrophone()
        {
            var format = new WaveFormat(8000, 16, 1);
            byte[] speaker = Samples.Speech(8000, 4.0, seed: 2);
            short[] far = Ozeki.Media.Converters.ToShortArray(speaker);
            // The microphone hears the speaker at half amplitude, 80 samples (10 ms) late, and
            // nothing else, so whatever the filter leaves is residual echo.
            byte[] mic = Samples.Pcm(far.Length, i => i >= 80 ? 0.5 * far[i - 80] / 32768.0 : 0);
            using var filter = new EchoFilter(format, 160, 1024, 0, format);
            var cleaned = new List<byte>();
            for (int at = 0; at + 320 <= mic.Length; at += 320)
            {
                // Far end and microphone get the same 320-byte slice each round, which keeps the
                // two signals aligned.
                filter.AddRemoteSamples(speaker, at, 320);
                filter.AddLocalSamples(mic, at, 320);
                cleaned.AddRange(filter.Filter() ?? new byte[0]);
            }
            // 16000 bytes are the last second at 8 kHz, 16-bit, measured after three seconds of
            // adaptation. The residual RMS must fall below 30 % of the echo's.
            int lastSecond = 8000 * 2;
            double before = Samples.Rms(mic[^lastSecond..]);
            double after = Samples.Rms(cleaned.ToArray()[^lastSecond..]);
            Assert.True(after < before * 0.3, $"echo {before:F4} -> {after:F4}");

            // The enhancer runs its pipeline: the speaker it follows feeds the canceller.
            var audio = new AudioFormat(8000, 1, 16);
            using var enhancer = new AudioQualityEnhancer(audio) { AutoGainControl = true, MaxGain = 20, GainSpeed = 10, NoiseReductionLevel = NoiseReductionLevel.High };
            var played = new Speaker();
            // The enhancer takes its far-end signal from the Speaker it follows, so each speaker
            // slice is played before the matching microphone slice.
            enhancer.SetEchoSource(played);
            enhancer.EchoDelay = 0;
            enhancer.Start();
            var output = new List<byte>();
            enhancer.DataSent += (s, d) => output.AddRange(d.Data);
            for (int at = 0; at + 320 <= mic.Length; at += 320)
            {
                played.OnDataReceived(this, new AudioData(audio, speaker[at..(at + 320)]));
                enhancer.OnDataReceived(this, new AudioData(audio, mic[at..(at + 320)], at));
            }
            // The enhancer must return exactly as many bytes as it was given.
            Assert.Equal(mic.Length, output.Count);
            Assert.True(Samples.Rms(output.ToArray()[^lastSecond..]) < before * 0.3);
        }

        [Fact]
        public void EchoFilter_ReturnsEveryFramePairBufferedSinceTheLastCall()
        {
            var format = new WaveFormat(8000, 16, 1);
            // 0.04 s at 8 kHz is 320 samples, or 640 bytes, which is two 160-sample frames. A
            // single Filter call must return both.
            byte[] twoFrames = Samples.Tone(8000, 300, 0.04);
            using var filter = new EchoFilter(format, 160, 256, 0, format);
            filter.AddRemoteSamples(twoFrames, 0, 640);
            filter.AddLocalSamples(twoFrames, 0, 640);
            Assert.Equal(640, filter.Filter().Length);
        }

        [Fact]
        public void WebMWriter_WritesVp8AndOpusThatFfprobeReadsBack()
        {
            var res = new OzResolution(160, 120);
            var video = new VideoFormat(VideoType.RAW, 10, res, OzPixelFormat.BGR24) { MaxBitrate = 200000 };
            var audio = new AudioFormat(48000, 1, 16) { AudioCodecType = AudioType.OPUS, AudioCodecBitrate = 32000 };
            string path = Path.Combine(Path.GetTempPath(), "ozeki-webm-" + Guid.NewGuid() + ".webm");
            var chunks = new List<byte[]>();
            try
            {
                // The writer runs twice, once into the file and once with no path, and the chunk
                // event collects output from both runs.
                foreach (string target in new[] { path, null })
                {
                    var writer = new WebMWriter(target, audio, video, 10);
                    writer.OnWebMDataWritten += (s, e) => chunks.Add(e.Item);
                    Assert.True(writer.Init());
                    using var vp8 = new VP8Encoder();
                    vp8.Init(res, 10, 200000);
                    var opus = new OpusCodec(32000, 1, 48000);
                    byte[] tone = Samples.Tone(48000, 440, 1.0);
                    // Ten video frames 100 ms apart are each followed by five 20 ms Opus frames.
                    // The 50 frames of 1920 bytes use exactly the 96000 bytes of the one-second
                    // tone.
                    for (int i = 0; i < 10; i++)
                    {
                        // The colours shift with each frame, so the encoder gets new content every
                        // time.
                        byte[] picture = Samples.Picture(160, 120, ((byte)(i * 20), 80, 40), (40, 80, (byte)(i * 20)));
                        writer.WriteVP8VideoData(vp8.Encode(new VideoData(video, picture, i)).Data, i * 100);
                        for (int j = 0; j < 5; j++)
                        {
                            int at = (i * 5 + j) * 1920;
                            writer.WriteOpusAudioData(opus.Encode(tone[at..(at + 1920)]), (i * 5 + j) * 20);
                        }
                    }
                    writer.Dispose();
                    opus.Dispose();
                }

                string streams = System.Text.Encoding.ASCII.GetString(CameraServerJobTests.Run("ffprobe", $"-v error -show_entries stream=codec_name -of csv=p=0 \"{path}\"").Output);
                // ffprobe prints one codec name per stream, so the file must hold a VP8 stream and
                // then an Opus stream.
                Assert.Equal(new[] { "vp8", "opus" }, streams.Split('\n', StringSplitOptions.RemoveEmptyEntries));
                Assert.NotEmpty(chunks);
                // The first chunk comes from the file run and must begin with the container's four
                // signature bytes.
                Assert.Equal(new byte[] { 0x1A, 0x45, 0xDF, 0xA3 }, chunks[0][..4]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ImageHelper_GivesFlippedBgrBytes_AndResourcesUnpackToTheirFolder()
        {
            // Four pixels a row make whole 4-byte BMP rows (the helper reads the rows unpadded).
            using var bitmap = new Bitmap(4, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            for (int x = 0; x < 4; x++)
            {
                // Row 0 is red 200 with green rising by 10 per pixel. Row 1 is blue 200 with the
                // same green steps.
                bitmap.SetPixel(x, 0, Color.FromArgb(200, 10 * x, 0));
                bitmap.SetPixel(x, 1, Color.FromArgb(0, 10 * x, 200));
            }

            // GetBytes returns Base64 text, which is decoded here back to the raw pixel bytes.
            byte[] bytes = Convert.FromBase64String(new ImageHelper().GetBytes(bitmap));

            // The BMP's bottom-up rows come back top row first, each pixel blue, green, red.
            Assert.Equal(new byte[] { 0, 0, 200, 0, 10, 200, 0, 20, 200, 0, 30, 200, 200, 0, 0, 200, 10, 0, 200, 20, 0, 200, 30, 0 }, bytes);

            ResourceManager.UnpackX64Resources();
            string opus = Path.Combine(ResourceManager.GetX64ResourcePath(), "opus_x64.so");
            // The unpacked Opus library must be a real binary of more than 10000 bytes, not an
            // empty file.
            Assert.True(new FileInfo(opus).Length > 10000);
            Assert.True(File.Exists(Path.Combine(ResourceManager.GetX64ResourcePath(), "LinuxNativeLib.so")));
        }

        [Fact]
        public void CameraLog_CollectsAndSavesLines_AndRtspCodesAreRegistered()
        {
            // With MaxLogCount 3, the log keeps at most three entries.
            var log = new CameraLog { MaxLogCount = 3 };
            var source = OzLogSource.Create("CameraTest");
            log.Add(new OzLogMessage(source, LogLevel.Info, "", "connecting", false));
            log.Add(new OzLogMessage(source, LogLevel.Error, "", "no answer", false));
            // While the log is disabled, Get returns nothing, yet the added messages are kept.
            // After enabling, Get shows three entries, one ahead of the two added.
            Assert.Empty(log.Get());

            log.Enabled = true;
            Assert.Equal(3, log.Get().Count);
            Assert.Equal("no answer", log.Get(LogLevel.Error).Single().Message);
            log.Add(new OzLogMessage(source, LogLevel.Info, "", "connected", false));
            // The fourth entry pushes out the oldest, leaving the three messages in the order they
            // were added.
            Assert.Equal(new[] { "OS", "connecting", "no answer", "connected" }.Skip(1), log.Get().Select(m => m.Message));

            string path = Path.Combine(Path.GetTempPath(), "ozeki-camlog-" + Guid.NewGuid() + ".txt");
            try
            {
                // Saving at Info writes two lines from the three kept entries.
                Assert.True(log.SaveToFile(path, LogLevel.Info));
                Assert.Equal(2, File.ReadAllLines(path).Length);
                // The RTSP log has its own Enabled flag and saves to a file of its own.
                log.Rtsp.Enabled = true;
                log.Rtsp.Add(new OzLogMessage(source, LogLevel.Trace, "", "OPTIONS rtsp://127.0.0.1/ RTSP/1.0", false));
                Assert.True(log.Rtsp.SaveToFile(path));
                Assert.Contains("OPTIONS rtsp://127.0.0.1/", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }

            var sink = new LogSink();
            // The sink takes every level from Trace up. RegisterLogCodes runs before code 100000
            // is logged, to give that code its level and text.
            Logger.Attach(sink, new LogConfig(LogLevel.Trace));
            Logger.Open();
            RTSPLogSource.RegisterLogCodes();
            LogManager.LogWithCode(LogManager.GetLogger("Camera.Test"), 100000);
            Logger.Detach(sink);
            LogEvent logged = sink.Events.Single(e => e.LoggerName == "Camera.Test");
            Assert.Equal((LogLevel.Info, "RTSP Client has been created."), (logged.Level, logged.Message));
        }

        private class LogSink : ILogger
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Append(LogEvent logEvent)
            {
                // The lock serialises appends made while the sink is attached to the logger.
                lock (Events)
                {
                    Events.Add(logEvent);
                }
            }
        }
    }
}
