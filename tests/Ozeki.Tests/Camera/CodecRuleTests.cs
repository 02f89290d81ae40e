using Ozeki.Common;
using Ozeki.Media;
using Xunit;

namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// The codec factory's and codec manager's choices and the rules of the echo filter, the audio
    /// enhancer and the voice detector.
    /// </summary>
    [Collection("Camera resources")]
    public class CodecRuleTests
    {
        [Fact]
        public void CodecFactory_ChoosesFormatsAndRefusesWhatItHasNoCodecFor()
        {
            var factory = new CodecFactory();
            Assert.Null(factory.CreateAudioEncoder(new AudioFormat { AudioCodecType = AudioType.PCML16 }));
            Assert.Null(factory.CreateAudioEncoder(new AudioFormat(8000, 1, 16, 25) { AudioCodecType = AudioType.iLBC }));
            Assert.Null(factory.CreateVideoEncoder(new VideoFormat(VideoType.MPEG4, new OzResolution(176, 144), OzPixelFormat.BGR24)));
            Assert.Null(factory.CreateVideoDecoder(VideoType.RAW));

            // A decoder's format is the PCM it gives: G.726 (whatever its bit rate) and GSM are 8 kHz
            // mono, Opus keeps the negotiated rate and channels, L16 its rate; an encoder keeps the
            // negotiated format.
            var opus = new AudioFormat(48000, 2, 16) { AudioCodecType = AudioType.OPUS, AudioCodecBitrate = 32000 };
            Assert.Equal((48000, 2), Pcm(factory.CreateAudioDecoder(opus)));
            Assert.Same(opus, factory.CreateAudioEncoder(opus).Format);
            Assert.Equal((8000, 1), Pcm(factory.CreateAudioDecoder(new AudioFormat(8000, 1, 16) { AudioCodecType = AudioType.G726_32 })));
            Assert.Equal((8000, 1), Pcm(factory.CreateAudioDecoder(new AudioFormat(16000, 2, 16) { AudioCodecType = AudioType.GSM })));
            Assert.Equal((16000, 1), Pcm(factory.CreateAudioDecoder(new AudioFormat(16000, 2, 16) { AudioCodecType = AudioType.L16 })));

            // On Linux the manager offers G.711, Opus, telephone events and H.264; the trial leaves G.729 off.
            var enabled = SelectableCodecManager.CreateInstance().GetEnabledCodecFactories();
            Assert.Equal(new[] { 8, 0, 120, 101, 99 }, enabled.Keys);
            Assert.Equal(new[] { "PCMA", "PCMU", "opus", "telephone-event", "H264" }, enabled.Values.Select(f => f.EncodingName));
            Assert.False(LicenseManagement.Instance.Legitimacy.G729Enabled);
            byte[] digits = { 1, 0x8A, 0, 160 };
            Assert.Same(digits, enabled[101].CreateCodec().Encode(digits));
        }

        private static (int, int) Pcm(IAudioDecoder decoder)
        {
            using (decoder)
            {
                return (decoder.Format.SampleRate, decoder.Format.Channels);
            }
        }

        [Fact]
        public void EchoFilter_WaitsForTheDelayOfSpeakerAudio_AndStartsOverWhenTheSpeakerRunsDry()
        {
            var format = new WaveFormat(8000, 16, 1);
            byte[] frame = Samples.Tone(8000, 300, 0.02);
            using var filter = new EchoFilter(format, 160, 256, 40, format);

            // Microphone audio before 40 ms (640 bytes) of speaker audio is dropped.
            filter.AddRemoteSamples(frame, 0, 320);
            filter.AddLocalSamples(frame, 0, 320);
            Assert.Null(filter.Filter());
            filter.AddRemoteSamples(frame, 0, 320);
            filter.AddLocalSamples(frame, 0, 320);
            Assert.Equal(320, filter.Filter().Length);
            filter.AddLocalSamples(frame, 0, 320);
            Assert.Equal(320, filter.Filter().Length);

            // The speaker ran dry: the buffers reset and the delay applies again.
            Assert.Null(filter.Filter());
            filter.AddRemoteSamples(frame, 0, 320);
            filter.AddLocalSamples(frame, 0, 320);
            Assert.Null(filter.Filter());
        }

        [Fact]
        public void AudioQualityEnhancer_PassesFramesWhileStopped_AndProcessesThemWhenStarted()
        {
            var format = new AudioFormat(8000, 1, 16);
            using var enhancer = new AudioQualityEnhancer(format) { NoiseReductionLevel = NoiseReductionLevel.High };
            var sent = new List<AudioData>();
            enhancer.DataSent += (s, d) => sent.Add(d);
            var noise = new Random(3);
            var frame = new AudioData(format, Samples.Pcm(160, i => 0.01 * (noise.NextDouble() - 0.5)), 5);

            enhancer.OnDataReceived(this, frame);
            Assert.Same(frame, sent.Single());

            enhancer.Start();
            for (int i = 0; i < 50; i++)
            {
                enhancer.OnDataReceived(this, frame);
            }
            AudioData last = sent.Last();
            Assert.NotSame(frame, last);
            Assert.Equal((5L, 320), (last.Timestamp, last.Data.Length));
            Assert.True(Samples.Rms(last.Data) < Samples.Rms(frame.Data) / 2, "the noise was not reduced");

            // The enhancer made without a format can be disposed.
            new AudioQualityEnhancer().Dispose();
        }

        [Fact]
        public void VadDetector_TakesTenMillisecondBlocksUntilDisposed()
        {
            var detector = new VADDetector();
            Assert.Equal(20004, Assert.Throws<MediaException>(() => detector.Detect(new byte[320])).ErrorCode);
            Assert.Equal(VADStatus.VoiceEnded, detector.Detect(new byte[160]));
            detector.Dispose();
            Assert.Equal(20003, Assert.Throws<MediaException>(() => detector.Detect(new byte[160])).ErrorCode);
        }
    }
}
