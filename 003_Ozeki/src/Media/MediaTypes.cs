using System;
using System.Numerics;

namespace Ozeki.Media
{
    /// <summary>
    /// The format of PCM audio: sample rate, sample size and channels.
    /// </summary>
    public class WaveFormat
    {
        /// <summary>
        /// 8000 Hz, 16 bit, mono.
        /// </summary>
        public WaveFormat() : this(8000, 16, 1)
        {
        }

        /// <summary>
        /// Creates a PCM format.
        /// </summary>
        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        /// <summary>Samples per second per channel.</summary>
        public int SampleRate { get; private set; }

        /// <summary>Bits of one sample.</summary>
        public int BitsPerSample { get; private set; }

        /// <summary>The number of channels.</summary>
        public int Channels { get; private set; }

        /// <summary>Bytes of one second of audio.</summary>
        public int AverageBytesPerSec => SampleRate * Channels * BitsPerSample / 8;

        /// <summary>
        /// The byte count of the given milliseconds of audio, rounded down to whole sample frames.
        /// </summary>
        public int ConvertLatencyToByteSize(int milliseconds)
        {
            int bytes = (int)((long)AverageBytesPerSec * milliseconds / 1000);
            int blockAlign = Channels * BitsPerSample / 8;
            return blockAlign > 0 ? bytes - bytes % blockAlign : bytes;
        }
    }

    /// <summary>
    /// The PCM formats a sound device reports (the Windows wave capability flags): rate
    /// 11.025/22.05/44.1/48/96 kHz, Mono or Stereo, 8 or 16 bit.
    /// </summary>
    [Flags]
    public enum SupportedWaveFormat
    {
        WAVE_FORMAT_1M08 = 0x1,
        WAVE_FORMAT_1S08 = 0x2,
        WAVE_FORMAT_1M16 = 0x4,
        WAVE_FORMAT_1S16 = 0x8,
        WAVE_FORMAT_2M08 = 0x10,
        WAVE_FORMAT_2S08 = 0x20,
        WAVE_FORMAT_2M16 = 0x40,
        WAVE_FORMAT_2S16 = 0x80,
        WAVE_FORMAT_44M08 = 0x100,
        WAVE_FORMAT_44S08 = 0x200,
        WAVE_FORMAT_44M16 = 0x400,
        WAVE_FORMAT_44S16 = 0x800,
        WAVE_FORMAT_48M08 = 0x1000,
        WAVE_FORMAT_48S08 = 0x2000,
        WAVE_FORMAT_48M16 = 0x4000,
        WAVE_FORMAT_48S16 = 0x8000,
        WAVE_FORMAT_96M08 = 0x10000,
        WAVE_FORMAT_96S08 = 0x20000,
        WAVE_FORMAT_96M16 = 0x40000,
        WAVE_FORMAT_96S16 = 0x80000,
    }

    /// <summary>
    /// Conversions of <see cref="SupportedWaveFormat"/>.
    /// </summary>
    public static class SupportedWaveFormatEx
    {
        private static readonly int[] _rates = { 11025, 22050, 44100, 48000, 96000 };

        /// <summary>
        /// The wave format of a single flag (the lowest one if several are set).
        /// </summary>
        public static WaveFormat AsWaveFormat(this SupportedWaveFormat format)
        {
            int bit = BitOperations.TrailingZeroCount((int)format);
            return new WaveFormat(_rates[bit / 4], bit % 4 >= 2 ? 16 : 8, bit % 2 == 1 ? 2 : 1);
        }
    }

    /// <summary>
    /// The direction of a sound device.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>A playback device (speaker).</summary>
        Playback,
        /// <summary>A recording device (microphone).</summary>
        Recording,
    }

    /// <summary>
    /// The audio programming interface a device is reached through.
    /// </summary>
    public enum AudioApi
    {
        /// <summary>Windows multimedia (wave) API.</summary>
        WinMM,
        /// <summary>DirectSound.</summary>
        DirectSound,
        /// <summary>Windows Audio Session API.</summary>
        WASAPI,
        /// <summary>Linux ALSA.</summary>
        ALSA,
    }

    /// <summary>
    /// The low level description of a device as PortAudio reports it; passed along unread.
    /// </summary>
    public class PortAudioDeviceInfo
    {
    }

    /// <summary>
    /// The audio codecs. Opus48000 is another spelling of OPUS.
    /// </summary>
    public enum AudioType
    {
        PCMU_ULaw,
        PCMA_ALaw,
        PCML16,
        L16,
        GSM,
        G722,
        G723,
        G726_16,
        G726_24,
        G726_32,
        G726_40,
        G728,
        G729,
        iLBC,
        OPUS,
        MPEG4_AAC,
        NARROWBAND_SPEEX,
        WIDEBAND_SPEEX,
        SUPERWIDEBAND_SPEEX,
        Opus48000 = OPUS,
    }

    /// <summary>
    /// The kind of conversion an audio converter does.
    /// </summary>
    public enum AudioConverterType
    {
        /// <summary>PCM to PCM.</summary>
        Pcm,
    }

    /// <summary>
    /// Converts audio data from one format to another.
    /// </summary>
    public interface IAudioDataConverter : IDisposable
    {
        /// <summary>The kind of conversion.</summary>
        AudioConverterType Type { get; }

        /// <summary>The format of the input.</summary>
        WaveFormat InputFormat { get; }

        /// <summary>The format of the output.</summary>
        WaveFormat OutputFormat { get; }

        /// <summary>True once disposed.</summary>
        bool Disposed { get; }

        /// <summary>
        /// Converts a block of audio.
        /// </summary>
        byte[] Convert(byte[] data);
    }
}
