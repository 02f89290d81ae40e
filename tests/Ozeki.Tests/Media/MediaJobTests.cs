/*
 * Exercises the audio helpers directly, with no host. Covers format choice on device info, PCM
 * byte and sample conversion, the raw file reader and codec list intersection.
 */
using Ozeki.Media;
using Xunit;

namespace Ozeki.Tests.Media
{
    /// <summary>
    /// The audio device model, the converters, the raw PCM reader and codec intersection.
    /// </summary>
    public class MediaJobTests
    {
        [Fact]
        public void DeviceBuilder_ChoosesTheOptimalFormatFromTheSupportedOnes()
        {
            AudioDeviceInfo flags = new AudioDeviceInfoBuilder()
                .SetDeviceType(DeviceType.Recording)
                .SetSupportedWaveFormats(SupportedWaveFormat.WAVE_FORMAT_1M08 | SupportedWaveFormat.WAVE_FORMAT_48S16 | SupportedWaveFormat.WAVE_FORMAT_96M16)
                .Build();
            // Each flag set becomes one supported format, shown as rate/bits/channels.
            Assert.Equal(new[] { "11025/8/1", "48000/16/2", "96000/16/1" }, flags.SupportedFormats.Select(Text));
            Assert.Equal("48000/16/2", Text(flags.GetOptimalWaveFormat()));

            // Without 48 kHz 16 bit stereo the last listed format is taken, also from a plain list.
            AudioDeviceInfo list = new AudioDeviceInfoBuilder()
                .SetSupportedFormats(new List<SupportedWaveFormat> { SupportedWaveFormat.WAVE_FORMAT_2M16, SupportedWaveFormat.WAVE_FORMAT_44S08 })
                .Build();
            Assert.Equal("44100/8/2", Text(list.GetOptimalWaveFormat()));
            // A device with no formats still answers 8000 Hz, 16 bit mono.
            Assert.Equal("8000/16/1", Text(new AudioDeviceInfo().GetOptimalWaveFormat()));
        }

        [Fact]
        public void Converters_ConvertPcm_AndTheSyncWrapperDisposesItsConverterOnce()
        {
            byte[] pcm = { 0x01, 0x02, 0xFF, 0x7F, 0x00, 0x80 };
            short[] samples = Converters.ToShortArray(pcm);
            // Samples are little-endian: bytes 01 02 give 0x0201, FF 7F give 32767, and 00 80 give
            // -32768. Converting back restores the same bytes.
            Assert.Equal(new short[] { 0x0201, short.MaxValue, short.MinValue }, samples);
            Assert.Equal(pcm, Converters.ToByteArray(samples));
            // Signed and unsigned 8-bit samples differ in the top bit, so 0 becomes 128, 200
            // becomes 72 and 128 becomes 0.
            Assert.Equal(new byte[] { 128, 72, 0 }, new byte[] { 0, 200, 128 }.ConvertSignedUnsigned());

            var inner = new NoConverter(new WaveFormat(), new WaveFormat(16000, 16, 1));
            var sync = new SyncAudioDataConverter(inner);
            Assert.Same(pcm, sync.Convert(pcm));
            Assert.Equal(16000, sync.OutputFormat.SampleRate);
            Assert.Equal(AudioConverterType.Pcm, sync.Type);
            // A second Dispose is expected not to throw.
            sync.Dispose();
            sync.Dispose();
            Assert.True(sync.Disposed);
        }

        [Fact]
        public void RawFileReader_ReadsPcmInTheGivenFormat()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, Enumerable.Range(0, 320).Select(i => (byte)i).ToArray());
                var format = new WaveFormat(8000, 16, 1);
                using (var reader = new RawFileReader(path, format))
                {
                    Assert.Same(format, reader.Format);
                    Assert.Equal(320, reader.Length);
                    // 8000 Hz, 16 bit mono is 16000 bytes a second, so 10 ms is 160 bytes, half of
                    // the 320-byte file. Byte i holds i, so frame[159] is 159.
                    byte[] frame = new byte[format.ConvertLatencyToByteSize(10)];
                    Assert.Equal(160, reader.Read(frame, 0, frame.Length));
                    Assert.Equal(159, frame[159]);
                    Assert.Equal(160, reader.Position);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CommonAudioTypes_AreTheIntersection_WithDuplicatesMultiplied()
        {
            var common = AudioTypeHelper.GetCommonAudioTypes(
                new[] { AudioType.PCMU_ULaw, AudioType.OPUS, AudioType.G729, AudioType.PCMU_ULaw },
                new[] { AudioType.Opus48000, AudioType.PCMU_ULaw, AudioType.GSM });
            // The result keeps the first list's order and duplicates. OPUS matches Opus48000, G729
            // has no match, GSM is never taken, and PCMU appears twice because the first list
            // holds it twice.
            Assert.Equal(new[] { AudioType.PCMU_ULaw, AudioType.OPUS, AudioType.PCMU_ULaw }, common);
        }

        private static string Text(WaveFormat format) => $"{format.SampleRate}/{format.BitsPerSample}/{format.Channels}";
    }
}
