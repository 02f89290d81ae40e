using System;
using System.Text;
using System.Threading;
using Ozeki.Common;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
    /// <summary>
    /// An implementation of the Opus audio codec for encoding and decoding audio.
    /// </summary>
    /// <remarks>
    /// Opus is a versatile audio codec that supports both music and voice, 
    /// known for its low latency, adjustable compression, and support for 
    /// constant or variable bitrate (VBR) encoding. This class provides 
    /// mechanisms to configure and utilize these features.
    /// </remarks>
    public class OpusCodec : ICodec, IDisposable
    {
        /// <summary>
        /// The target bitrate for encoding, specified in bits per second (bps).
        /// </summary>
        private int _bitrate;

        /// <summary>
        /// The number of audio channels supported by the codec.
        /// </summary>
        /// <remarks>
        /// This defines how many audio streams (e.g., mono or stereo) are encoded or decoded.
        /// Higher channel counts require more processing power and bandwidth.
        /// </remarks>
        private int _channels;

        /// <summary>
        /// The sampling rate of the audio, measured in hertz (Hz).
        /// </summary>
        /// <remarks>
        /// This determines the number of audio samples taken per second and directly affects
        /// the quality and compatibility of the audio being encoded or decoded.
        /// </remarks>
        private int _sampleRate;

        /// <summary>
        /// Specifies whether constant bitrate (CBR) encoding is enabled.
        /// </summary>
        /// <remarks>
        /// When set to <c>true</c>, CBR encoding is used, ensuring that audio is encoded at a target bitrate and does not
        /// exceed that bitrate. This property is defined at initialization and cannot be modified afterward.
        /// </remarks>
        private bool _cbr;

        /// <summary>
        /// Indicates whether inband forward error correction (FEC) is enabled.
        /// </summary>
        /// <remarks>
        /// <para>
        /// When enabled, inband FEC allows the inclusion of redundant information within the audio stream to help recover
        /// lost packets without requesting retransmission. This is particularly useful in unreliable network environments
        /// where packet loss is common.
        /// </para>
        /// <para>
        /// This property is set during the initialization and cannot be modified afterward.
        /// </para>
        /// </remarks>
        private bool _useInbandFec;


        /// <summary>
        /// Indicates whether Discontinuous Transmission (DTX) is enabled.
        /// </summary>
        /// <remarks>
        /// <para>
        /// When DTX is enabled, the codec optimizes bandwidth usage by stopping audio transmission
        /// during periods of silence. This feature is particularly useful for reducing data usage
        /// in bandwidth-constrained environments or for conserving network resources.
        /// </para>
        /// <para>
        /// This property cannot be modified after the codec instance is initialized.
        /// </para>
        /// </remarks>
        private bool _useDtx;

        /// <summary>
        /// 0 while live, 1 once disposed. It is an int so Interlocked can flip it atomically.
        /// </summary>
        private int _disposed = 0;

        /// <summary>
        /// Represents the safe handle for the Opus decoder session. 
        /// </summary>
        /// <remarks>
        /// The <c>_decoderHandle</c> is used to manage the lifecycle of the native Opus decoder. It is initialized
        /// during the construction of the <see cref="OpusCodec"/> instance and is released when the object is disposed.
        /// </remarks>
        /// <seealso cref="OpusCodec"/>
        private SafeHandle _decoderHandle;

        /// <summary>
        /// Represents the safe handle for the Opus encoder session, ensuring proper resource management and cleanup.
        /// </summary>
        /// <remarks>
        /// The <c>_encoderHandle</c> is a <see cref="SafeHandle"/> instance that encapsulates the Opus encoder session reference.
        /// It is used internally to manage the lifecycle of the encoder, including initialization, configuration, and disposal.
        /// Using a safe handle ensures that unmanaged resources are handled correctly, even in the presence of exceptions or finalization.
        /// </remarks>
        private SafeHandle _encoderHandle;

        private readonly object decodeLock = new object();

        private readonly object encodeLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="OpusCodec"/> class with the specified configuration options.
        /// </summary>
        /// <param name="bitrate">The bitrate to use for encoding, specified in bits per second (bps).</param>
        /// <param name="channels">The number of audio channels supported (e.g., 1 for mono, 2 for stereo).</param>
        /// <param name="sampleRate">The sample rate of audio data, specified in Hz.</param>
        /// <param name="cbr">Indicates whether constant bitrate (CBR) encoding is used; otherwise, variable bitrate (VBR) is used.</param>
        /// <param name="useInbandFec">Determines whether to enable inband forward error correction (FEC). This helps to recover lost packets during transmission.</param>
        /// <param name="useDtx">Indicates whether discontinuous transmission (DTX) is enabled. DTX conserves bandwidth by silencing audio during no speech.</param>
        /// <exception cref="VoIPException">
        /// Thrown if the native Opus decoder or encoder cannot be created.
        /// </exception>
        /// <remarks>
        /// This constructor is used to create an instance of the <see cref="OpusCodec"/> configured for encoding and decoding
        /// audio using the Opus codec. It supports customization of encoding behavior and resource usage based on the provided
        /// parameters.
        /// </remarks>
        /// <example>
        /// <code>
        /// var codec = new OpusCodec(bitrate: 64000, channels: 2, sampleRate: 48000, cbr: false, useInbandFec: true, useDtx: true);
        /// </code>
        /// </example>
        public OpusCodec(int bitrate, int channels, int sampleRate, bool cbr = false,
            bool useInbandFec = false, bool useDtx = false)
        {
            _bitrate = bitrate;
            _channels = channels;
            _sampleRate = sampleRate;
            _cbr = cbr;
            _useInbandFec = useInbandFec;
            _useDtx = useDtx;

            // The native library must be loaded before the first opus_* call below.
            OpusApi.Load();

            // Initialize decoder
            var decoderPtr = OpusApi.opus_decoder_create(sampleRate, channels, out int decoderError);
            // Both the error code and the pointer are checked; either one alone marks a failed
            // create.
            if (decoderError != 0 || decoderPtr == IntPtr.Zero)
            {
                throw new VoIPException(ErrorCode.OPUS_DecoderInitializeFailed, "Opus decoder initialization failed.");
            }

            // From here on the decoder is freed only through this handle, which calls
            // opus_decoder_destroy when released.
            _decoderHandle = new DelegatingSafeHandleZeroOneIsInvalid(
                decoderPtr,
                (h) => OpusApi.opus_decoder_destroy(h),
                owner: this);

            // Initialize encoder
            var encoderPtr = OpusApi.opus_encoder_create(sampleRate, channels, OpusApi.OPUS_APPLICATION_VOIP, out int encoderError);
            if (encoderError != 0 || encoderPtr == IntPtr.Zero)
            {
                throw new VoIPException(ErrorCode.OPUS_DecoderInitializeFailed, "Opus encoder initialization failed.");
            }

            _encoderHandle = new DelegatingSafeHandleZeroOneIsInvalid(
                encoderPtr,
                (h) => OpusApi.opus_encoder_destroy(h),
                owner: this);

            // Settings are applied once here and no member changes them later, so the properties
            // and GetFmtp report the fields as set. OPUS_SET_VBR takes 1 for variable bitrate, so
            // cbr = true sends 0.
            _encoderHandle.WithHandle(h =>
            {
                // Set bitrate
                OpusApi.opus_encoder_ctl(h, OpusApi.OPUS_SET_BITRATE_REQUEST, _bitrate);

                // Set VBR/CBR
                OpusApi.opus_encoder_ctl(h, OpusApi.OPUS_SET_VBR_REQUEST, _cbr ? 0 : 1);

                // Set Inband FEC
                OpusApi.opus_encoder_ctl(h, OpusApi.OPUS_SET_INBAND_FEC_REQUEST, _useInbandFec ? 1 : 0);

                // Set DTX
                OpusApi.opus_encoder_ctl(h, OpusApi.OPUS_SET_DTX_REQUEST, _useDtx ? 1 : 0);
            });
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="OpusCodec"/> class.
        /// </summary>
        /// <remarks>
        /// This destructor invokes the <see cref="Dispose(bool)"/> method with the
        /// parameter set to <c>false</c>, ensuring unmanaged resources are released
        /// even if <see cref="Dispose()"/> or <see cref="Dispose(bool)"/> is not called explicitly.
        /// </remarks>
        ~OpusCodec()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Gets the bitrate, in bits per second, used for encoding and decoding audio.
        /// </summary>
        public int Bitrate => _bitrate;

        /// <summary>
        /// Gets the number of audio channels used for encoding.
        /// </summary>
        public int Channels => _channels;

        /// <summary>
        /// Gets a description of the Opus codec.
        /// </summary>
        public virtual string Description => "Opus";

        /// <summary>
        /// Gets the encoding name for the codec.
        /// </summary>
        public string EncodingName => "Opus";

        /// <summary>
        /// Gets the type of media used by the Opus codec.
        /// </summary>
        public MediaType MediaType => MediaType.AUDIO;

        /// <summary>
        /// Gets the packetization time for the Opus codec.
        /// </summary>
        /// <value>
        /// Defines the packetization time, which is fixed at 20 milliseconds for Opus codec.
        /// </value>
        public int PacketizationTime => 20;

        /// <summary>
        /// Gets the payload type used by the Opus codec.
        /// </summary>
        public CodecPayloadType PayloadType => CodecPayloadType.OPUS;

        /// <summary>
        /// Gets the sample rate used for audio processing.
        /// </summary>
        public int SampleRate => _sampleRate;

        /// <summary>
        /// Decodes the provided input data using the Opus codec and returns the decoded data.
        /// </summary>
        /// <remarks>
        /// The decoding process leverages the Opus codec's native library to convert encoded data into its original PCM format.
        /// Ensure the input data conforms to the Opus encoding standard for successful decoding.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="data"/> is <c>null</c>.</exception>
        /// <param name="data">The Opus-encoded data to be decoded. Must not be null.</param>
        /// <returns>The decoded PCM data representing the original audio signal, or <c>null</c> if decoding fails.</returns>
        public byte[] Decode(byte[] data)
        {
            ArgumentNullException.ThrowIfNull(data);

            // Serialises use of the native decoder state. This lock is independent of the encode
            // lock.
            lock (this.decodeLock)
            {
                // Room for the longest packet Opus allows, 120 ms per channel, interleaved: 5760 * 2
                // shorts at 48 kHz stereo. Packets of any allowed duration fit.
                int frameSize = this._sampleRate / 1000 * 120;
                short[] decoded = new short[frameSize * this._channels];

                // The final 0 requests normal decoding rather than recovery from forward error
                // correction data.
                int decodedSamples = this._decoderHandle.WithHandle(h => OpusApi.opus_decode(h, data, data.Length, decoded, frameSize, 0));

                if (decodedSamples < 0)
                {
                    //cannot decode
                    return null;
                }

                // decodedSamples counts samples per channel, so the byte length is samples *
                // channels * 2. For example, 960 stereo samples give 3840 bytes.
                byte[] pcmBytes = new byte[decodedSamples * this._channels * 2];

                Buffer.BlockCopy(decoded, 0, pcmBytes, 0, pcmBytes.Length);

                return pcmBytes;
            }
        }

        /// <summary>
        /// Encodes the provided PCM audio data into an Opus-encoded stream.
        /// </summary>
        /// <param name="data">
        /// The raw PCM audio data to be encoded. Must be a non-null byte array representing audio samples in 16-bit PCM format.
        /// </param>
        /// <returns>
        /// A byte array containing the Opus-encoded data. Returns <c>null</c> if the encoding process fails
        /// or the frame is suppressed by DTX.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="data"/> is <c>null</c>.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This method converts the input PCM data into an Opus stream by utilizing the Opus encoder.
        /// The input data must match the expected frame size as defined by the sample rate and packetization time.
        /// </para>
        /// <para>
        /// Any unused space in the output buffer is trimmed to ensure the returned byte array contains only the valid encoded data.
        /// </para>
        /// </remarks>
        public byte[] Encode(byte[] data)
        {
            ArgumentNullException.ThrowIfNull(data);

            // Encode and decode use separate locks, so one thread can encode while another
            // decodes. The encoder state is never entered by two threads at once.
            lock (this.encodeLock)
            {
                // Samples per channel in one 20 ms frame. The division comes first, so 48000 Hz
                // gives 48 * 20 = 960, and a rate that is not a multiple of 1000 is truncated:
                // 44100 gives 44 * 20 = 880. opus_encode reads frameSize samples per channel from
                // pcm, so a full frame is 1920 bytes at 48 kHz mono, 3840 at stereo. Shorter input is
                // padded with silence and a trailing odd byte is ignored.
                int frameSize = this._sampleRate / 1000 * PacketizationTime;

                short[] pcm = new short[Math.Max(frameSize * this._channels, data.Length / 2)];
                Buffer.BlockCopy(data, 0, pcm, 0, data.Length & ~1);

                // This is a fixed ceiling for one packet. opus_encode is given this length and
                // returns a negative error rather than writing past it.
                byte[] buffer = new byte[2000];

                int encodedBytes = this._encoderHandle.WithHandle(
                    h => OpusApi.opus_encode(h, pcm, frameSize, buffer, buffer.Length));

                // Negative results are Opus error codes. They are not passed on; the frame is
                // dropped and null is returned.
                if (encodedBytes < 0)
                {
                    return null;
                }

                // With DTX on, Opus emits a one-byte packet during silence. It is returned as null
                // so the caller sends nothing for this frame, the same result the caller sees for
                // a failed encode.
                if (encodedBytes == 1) // DTX
                {
                    return null;
                }

                // Right-size what we return
                byte[] encoded = new byte[encodedBytes];
                Array.Copy(buffer, encoded, encodedBytes);
                return encoded;
            }
        }

        /// <summary>
        /// Gets the format parameter string for the Opus codec.
        /// </summary>
        /// <returns>A string containing the codec's format parameters.</returns>
        public string GetFmtp()
        {
            StringBuilder sb = new StringBuilder();

            // Produces, for example,
            // "maxplaybackrate=48000;maxaveragebitrate=64000;sprop-maxcapturerate=48000". The
            // playback and capture rates both report the single sample rate.
            sb.Append($"maxplaybackrate={this._sampleRate}");
            sb.Append($";maxaveragebitrate={this._bitrate}");
            sb.Append($";sprop-maxcapturerate={this._sampleRate}");
            
            // The optional flags are appended only when enabled, so a codec with default settings
            // lists none of them.
            if (this._cbr)
            {
                sb.Append($";cbr={(this._cbr ? 1 : 0)}");
            }
            if (this._useInbandFec)
            {
                sb.Append($";useinbandfec={(this._useInbandFec ? 1 : 0)}");
            }
            if (this._useDtx)
            {
                sb.Append($";usedtx={(this._useDtx ? 1 : 0)}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Releases all resources used by the Opus codec instance.
        /// </summary>
        /// <remarks>
        /// Call this method to explicitly free unmanaged resources and suppress finalization.
        /// This is useful for deterministic resource cleanup when the codec is no longer needed.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the Opus codec and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">A boolean value indicating whether to release both managed and unmanaged resources (true) or only unmanaged resources (false).</param>
        /// <remarks>
        /// This method is called by the public <see cref="Dispose()"/> method and the finalizer. It ensures
        /// that native Opus encoder and decoder handles are properly released to prevent resource leaks.
        /// The `disposing` parameter determines whether managed resources, such as handles, are also cleaned up.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // The atomic swap makes disposal run exactly once, even if Dispose, the finalizer or
            // two threads race.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0) 
                return; // already disposed

            // The handles are touched only on the explicit path. On the finalizer path they are
            // SafeHandles that finalize on their own and may already be released.
            if (disposing)
            {
                _decoderHandle?.Dispose();
                _decoderHandle = null;
                _encoderHandle?.Dispose();
                _encoderHandle = null;
            }
        }
    }
}
