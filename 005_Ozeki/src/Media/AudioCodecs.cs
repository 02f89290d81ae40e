/*
 * Audio codecs for the media layer. Each factory reports its payload type, encoding name and fmtp,
 * builds the CodecDescription that goes into session descriptions, and creates the codec itself.
 * CodecG729 and CodecSpeex wrap native libraries through P/Invoke. They cut 16-bit PCM into whole
 * frames and serialize Encode, Decode and Dispose on one lock. Dispose frees the native state and
 * zeroes the handles, so later calls produce no frames. ACMAudioDataConverter resamples PCM in
 * managed code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Creates the iLBC codec of one mode (20 or 30 ms).
    /// </summary>
    internal class CodecFactoryiLBC : ICodecFactory
    {
        /// <summary>
        /// The iLBC frame length in milliseconds (20 or 30). It is used as the default codec mode
        /// and written into the fmtp as "mode=&lt;n&gt;".
        /// </summary>
        private readonly int _mode;

        public CodecFactoryiLBC(int mode)
        {
            _mode = mode;
        }

        public CodecPayloadType PayloadType => CodecPayloadType.ILBC;

        public string EncodingName => "iLBC";

        public ICodec CreateCodec()
        {
            return new CodeciLBC(_mode);
        }

        /// <summary>
        /// Spaces are removed before the search, so "mode = 30" also selects 30. A null fmtp keeps
        /// the factory's mode.
        /// </summary>
        public ICodec CreateCodec(string fmtpString)
        {
            // "mode=30" in the fmtp asks for the 30 ms mode; anything else keeps the factory's.
            return new CodeciLBC(fmtpString != null && fmtpString.Replace(" ", "").Contains("mode=30") ? 30 : _mode);
        }

        public CodecDescription CreateDescription()
        {
            // Describes an 8000 Hz mono audio stream and passes the factory's mode along with the
            // "mode=" fmtp.
            return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, _mode, GetFmtpValue());
        }

        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return "mode=" + _mode;
        }
    }

    /// <summary>
    /// The G.729 codec (Debian's libbcg729): 80 samples (10 ms) to 10 bytes.
    /// </summary>
    public class CodecG729 : ICodec, IDisposable
    {
        /// <summary>
        /// Every import below binds to this shared object name, so the library must be loadable
        /// under exactly that name at run time.
        /// </summary>
        private const string Lib = "libbcg729.so.0";

        [DllImport(Lib)] private static extern IntPtr initBcg729EncoderChannel(byte enableVad);
        [DllImport(Lib)] private static extern void closeBcg729EncoderChannel(IntPtr context);
        [DllImport(Lib)] private static extern void bcg729Encoder(IntPtr context, short[] input, byte[] bitStream, out byte bitStreamLength);
        [DllImport(Lib)] private static extern IntPtr initBcg729DecoderChannel();
        [DllImport(Lib)] private static extern void closeBcg729DecoderChannel(IntPtr context);
        [DllImport(Lib)] private static extern void bcg729Decoder(IntPtr context, byte[] bitStream, byte bitStreamLength, byte frameErasure, byte sidFrame, byte rfc3389Payload, short[] signal);

        /// <summary>
        /// Guards the two native channel handles: Encode, Decode and Dispose all take it, so a
        /// channel can't be closed while a frame is being coded on it.
        /// </summary>
        private readonly object _sync = new object();
        private IntPtr _encoder;
        private IntPtr _decoder;

        /// <summary>
        /// Creates the codec; the licence must allow G.729, as for the codec manager's offer.
        /// </summary>
        public CodecG729()
        {
            // The licence is checked before any native channel is opened, so a refused codec
            // allocates nothing.
            if (!LicenseManagement.Instance.Legitimacy.G729Enabled)
            {
                throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "G729 codec initialization has failed: the licence does not allow G729.");
            }
            _encoder = initBcg729EncoderChannel(0);
            _decoder = initBcg729DecoderChannel();
            // Either init function returning a null pointer means the library could not create
            // that channel, and the codec is unusable.
            if (_encoder == IntPtr.Zero || _decoder == IntPtr.Zero)
            {
                throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "G729 codec initialization has failed.");
            }
        }

        /// <summary>Encodes each whole 10 ms of 16-bit PCM.</summary>
        public byte[] Encode(byte[] data)
        {
            var output = new List<byte>();
            lock (_sync)
            {
                // A frame is 80 samples of 2 bytes, that is 160 bytes. For 400 bytes of input,
                // frames start at 0 and 160, and the last 80 bytes are dropped. The handle check
                // makes a disposed codec return an empty array.
                for (int at = 0; at + 160 <= data.Length && _encoder != IntPtr.Zero; at += 160)
                {
                    short[] frame = Converters.ToShortArray(data[at..(at + 160)]);
                    byte[] bits = new byte[10];
                    bcg729Encoder(_encoder, frame, bits, out byte length);
                    // Only the byte count the encoder reports is kept, so a frame may contribute
                    // fewer than 10 bytes.
                    output.AddRange(bits[..length]);
                }
            }
            return output.ToArray();
        }

        /// <summary>Decodes each whole 10-byte frame to 16-bit PCM.</summary>
        public byte[] Decode(byte[] data)
        {
            var output = new List<byte>();
            lock (_sync)
            {
                // Input is consumed in 10-byte frames. A 25-byte payload gives two frames, 320
                // bytes of PCM in all, and the trailing 5 bytes are ignored.
                for (int at = 0; at + 10 <= data.Length && _decoder != IntPtr.Zero; at += 10)
                {
                    short[] signal = new short[80];
                    // The three zero flags pass each frame to the decoder as a normal received
                    // frame.
                    bcg729Decoder(_decoder, data[at..(at + 10)], 10, 0, 0, 0, signal);
                    output.AddRange(Converters.ToByteArray(signal));
                }
            }
            return output.ToArray();
        }

        /// <summary>G729.</summary>
        public string Description => "G729";

        /// <summary>8000 Hz.</summary>
        public int SampleRate => 8000;

        /// <summary>G.729.</summary>
        public CodecPayloadType PayloadType => CodecPayloadType.G729;

        /// <summary>Audio.</summary>
        public MediaType MediaType => MediaType.Audio;

        /// <summary>G729.</summary>
        public string EncodingName => "G729";

        /// <summary>Mono.</summary>
        public int Channels => 1;

        /// <summary>20 ms.</summary>
        public int PacketizationTime => 20;

        /// <summary>8 kbit/s.</summary>
        public int Bitrate => 8000;

        /// <summary>Annex B (silence suppression) off.</summary>
        public string GetFmtp()
        {
            return "annexb=no";
        }

        /// <summary>Frees the coder channels.</summary>
        public void Dispose()
        {
            lock (_sync)
            {
                // Each handle is closed once and then zeroed, so a second Dispose does nothing and
                // the coding loops stop at their handle checks.
                if (_encoder != IntPtr.Zero)
                {
                    closeBcg729EncoderChannel(_encoder);
                    _encoder = IntPtr.Zero;
                }
                if (_decoder != IntPtr.Zero)
                {
                    closeBcg729DecoderChannel(_decoder);
                    _decoder = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>
    /// Creates the G.729 codec.
    /// </summary>
    internal class CodecFactoryG729 : ICodecFactory
    {
        public CodecPayloadType PayloadType => CodecPayloadType.G729;

        public string EncodingName => "G729";

        public ICodec CreateCodec()
        {
            return new CodecG729();
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return new CodecG729();
        }

        public CodecDescription CreateDescription()
        {
            // Same shape as the iLBC description but with no mode: 8000 Hz, one channel, fmtp
            // "annexb=no".
            return new CodecDescription((int)PayloadType, EncodingName, 8000, 1, GetMediaType(), 0, 0, GetFmtpValue());
        }

        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return "annexb=no";
        }
    }

    /// <summary>
    /// The Speex codec (Debian's libspeex1) of one band: 8000 (narrowband), 16000 (wideband) or
    /// 32000 Hz (ultra-wideband), one 20 ms frame at a time.
    /// </summary>
    public class CodecSpeex : ICodec, IDisposable
    {
        private const string Lib = "libspeex.so.1";
        /// <summary>
        /// The encoder control request used below to read the frame size (in samples) of the chosen
        /// mode.
        /// </summary>
        private const int GetFrameSize = 3;

        [DllImport(Lib)] private static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(Lib)] private static extern IntPtr speex_encoder_init(IntPtr mode);
        [DllImport(Lib)] private static extern void speex_encoder_destroy(IntPtr state);
        [DllImport(Lib)] private static extern int speex_encoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(Lib)] private static extern int speex_encode_int(IntPtr state, short[] input, IntPtr bits);
        [DllImport(Lib)] private static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(Lib)] private static extern void speex_decoder_destroy(IntPtr state);
        [DllImport(Lib)] private static extern int speex_decode_int(IntPtr state, IntPtr bits, short[] output);
        [DllImport(Lib)] private static extern void speex_bits_init(IntPtr bits);
        [DllImport(Lib)] private static extern void speex_bits_destroy(IntPtr bits);
        [DllImport(Lib)] private static extern void speex_bits_reset(IntPtr bits);
        [DllImport(Lib)] private static extern int speex_bits_write(IntPtr bits, byte[] output, int maxBytes);
        [DllImport(Lib)] private static extern void speex_bits_read_from(IntPtr bits, byte[] input, int length);

        private readonly object _sync = new object();
        private readonly int _frameSize;
        private IntPtr _encoder;
        private IntPtr _decoder;
        private IntPtr _bits;

        /// <summary>
        /// Creates the codec of that sample rate.
        /// </summary>
        public CodecSpeex(int sampleRate)
        {
            SampleRate = sampleRate;
            // The sample rate picks the Speex mode by threshold: 44100 gives 2, 22050 gives 1, and
            // 8000 or less gives 0. PayloadType uses the same thresholds, so the two always agree.
            IntPtr mode = speex_lib_get_mode(sampleRate >= 32000 ? 2 : sampleRate >= 16000 ? 1 : 0);
            _encoder = speex_encoder_init(mode);
            _decoder = speex_decoder_init(mode);
            // Native memory for the bit-packing state, shared by Encode and Decode and initialised
            // by speex_bits_init before any use.
            _bits = Marshal.AllocHGlobal(64);
            speex_bits_init(_bits);
            int frameSize = 0;
            // The frame size comes from the encoder rather than being assumed. The check below
            // rejects a zero result, which would otherwise make the Encode loop step by zero.
            speex_encoder_ctl(_encoder, GetFrameSize, ref frameSize);
            _frameSize = frameSize;
            if (_encoder == IntPtr.Zero || _decoder == IntPtr.Zero || _frameSize <= 0)
            {
                throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "Speex codec initialization has failed.");
            }
        }

        /// <summary>Encodes each whole frame of 16-bit PCM; the coded frames joined.</summary>
        public byte[] Encode(byte[] data)
        {
            var output = new List<byte>();
            lock (_sync)
            {
                // Steps by frameSize * 2 bytes. With a 160-sample frame, 700 bytes yields two
                // frames and 60 leftover bytes are dropped.
                for (int at = 0; at + _frameSize * 2 <= data.Length && _encoder != IntPtr.Zero; at += _frameSize * 2)
                {
                    speex_bits_reset(_bits);
                    speex_encode_int(_encoder, Converters.ToShortArray(data[at..(at + _frameSize * 2)]), _bits);
                    byte[] coded = new byte[1024];
                    // The bits are reset before each frame and written out after it, so each
                    // output chunk holds exactly one coded frame.
                    int length = speex_bits_write(_bits, coded, coded.Length);
                    output.AddRange(coded[..length]);
                }
            }
            return output.ToArray();
        }

        /// <summary>Decodes every frame of a payload to 16-bit PCM.</summary>
        public byte[] Decode(byte[] data)
        {
            var output = new List<byte>();
            lock (_sync)
            {
                // After Dispose this returns null, whereas Encode returns an empty array, so
                // callers of Decode must handle null.
                if (_decoder == IntPtr.Zero)
                {
                    return null;
                }
                // The whole payload is loaded into the bit state at once, so a packet carrying
                // several frames is decoded in one call.
                speex_bits_read_from(_bits, data, data.Length);
                short[] frame = new short[_frameSize];
                // speex_decode_int returns 0 for each decoded frame. The loop stops at the first
                // non-zero result, when the loaded bits run out or are invalid.
                while (speex_decode_int(_decoder, _bits, frame) == 0)
                {
                    output.AddRange(Converters.ToByteArray(frame));
                }
            }
            return output.ToArray();
        }

        /// <summary>speex.</summary>
        public string Description => "speex";

        /// <summary>The band's sample rate.</summary>
        public int SampleRate { get; private set; }

        /// <summary>The payload type of the band.</summary>
        public CodecPayloadType PayloadType => SampleRate >= 32000 ? CodecPayloadType.SPEEX_32K : SampleRate >= 16000 ? CodecPayloadType.SPEEX_16K : CodecPayloadType.SPEEX_8K;

        /// <summary>Audio.</summary>
        public MediaType MediaType => MediaType.Audio;

        /// <summary>speex.</summary>
        public string EncodingName => "speex";

        /// <summary>Mono.</summary>
        public int Channels => 1;

        /// <summary>20 ms.</summary>
        public int PacketizationTime => 20;

        /// <summary>Not fixed (0).</summary>
        public int Bitrate => 0;

        /// <summary>No fmtp.</summary>
        public string GetFmtp()
        {
            return null;
        }

        /// <summary>Frees the coder states.</summary>
        public void Dispose()
        {
            lock (_sync)
            {
                // Only the encoder handle is tested: all four resources are created together in
                // the constructor and are released and zeroed together here.
                if (_encoder != IntPtr.Zero)
                {
                    speex_encoder_destroy(_encoder);
                    speex_decoder_destroy(_decoder);
                    speex_bits_destroy(_bits);
                    Marshal.FreeHGlobal(_bits);
                    _encoder = _decoder = _bits = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>
    /// Converts 16-bit PCM between sample rates by linear interpolation (the channel count stays).
    /// </summary>
    public class ACMAudioDataConverter : IAudioDataConverter
    {
        /// <summary>
        /// Creates the converter from the source format to the destination format.
        /// </summary>
        public ACMAudioDataConverter(WaveFormat destination, WaveFormat source)
        {
            OutputFormat = destination;
            InputFormat = source;
        }

        /// <summary>PCM to PCM.</summary>
        public AudioConverterType Type => AudioConverterType.Pcm;

        /// <summary>The source format.</summary>
        public WaveFormat InputFormat { get; private set; }

        /// <summary>The destination format.</summary>
        public WaveFormat OutputFormat { get; private set; }

        /// <summary>True once disposed.</summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Converts a block of audio.
        /// </summary>
        public byte[] Convert(byte[] data)
        {
            // Zero channels is treated as mono, so the frame arithmetic never divides by zero.
            int channels = Math.Max(1, InputFormat.Channels);
            short[] input = Converters.ToShortArray(data);
            int inFrames = input.Length / channels;
            // The multiply is done in long to avoid int overflow on long buffers. For 4 frames at
            // 8000 Hz converted to 16000 Hz, the output has 8 frames. Empty input gives 0 frames
            // and an empty result.
            int outFrames = (int)((long)inFrames * OutputFormat.SampleRate / InputFormat.SampleRate);
            short[] output = new short[outFrames * channels];
            for (int i = 0; i < outFrames; i++)
            {
                // Maps each output frame back to a fractional input position. In the 8000 to 16000
                // example, output frame 1 lands at 0.5, between input frames 0 and 1.
                double position = (double)i * InputFormat.SampleRate / OutputFormat.SampleRate;
                // Both neighbours are clamped to the last input frame. Output frame 7 sits at 3.5,
                // so left and right are both 3 and the last sample is held rather than read past
                // the end.
                int left = Math.Min((int)position, inFrames - 1);
                int right = Math.Min(left + 1, inFrames - 1);
                double fraction = position - left;
                for (int ch = 0; ch < channels; ch++)
                {
                    // Weights the two neighbours by distance: at fraction 0.5, samples 100 and 200
                    // give 150. Interleaved channels are interpolated independently.
                    output[i * channels + ch] = (short)(input[left * channels + ch] * (1 - fraction) + input[right * channels + ch] * fraction);
                }
            }
            return Converters.ToByteArray(output);
        }

        /// <summary>
        /// Marks the converter disposed.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
        }
    }
}
