using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides methods to create audio and video encoders/decoders for various formats and codecs.
    /// This class is part of the factory design pattern for creating instances of codec wrappers.
    /// </summary>
    public class CodecFactory : CodecFactoryWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodecFactory"/> class, which provides functionality
        /// for creating video and audio encoders and decoders.
        /// </summary>
        /// <remarks>
        /// The <see cref="CodecFactory"/> class allows the creation of encoders and decoders for a variety of codecs,
        /// including H.264, H.263, and MPEG-4 for video, and PCM, G.711, AAC, and Opus for audio. Use this factory
        /// to abstract the complexities of creating codec-specific instances.
        /// </remarks>
        public CodecFactory() : base() { }

        /// <summary>
        /// Creates a video encoder capable of producing compressed video frames based on the specified video codec for maximum compactness.
        /// </summary>
        /// <param name="format">The video format, containing details about the desired codec type, resolution, framerate, and other encoding settings.</param>
        /// <returns>An instance of <see cref="IVideoEncoder"/> based on the provided codec wrapper, or <c>null</c> if no suitable encoder is found for the specified codec.</returns>
        /// <remarks>
        /// The supported codecs include H.264 and H.263.
        /// </remarks>
        public override IVideoEncoder CreateVideoEncoder(VideoFormat format)
        {
            // Each H.263 variant passes its own VideoType to the encoder. MPEG-4 has a decoder
            // below but no case here, so it returns null like any unknown type.
            switch (format.CodecType)
            {
                case VideoType.H264:
                    return createH264Encoder(format);
                case VideoType.H263_1998_Ozeki:
                    return new H263Encoder(VideoType.H263_1998_Ozeki);
                case VideoType.H263:
                    return new H263Encoder(VideoType.H263);

                // Unsupported types yield null rather than an exception, so callers must check the
                // result.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates an H.264 video encoder based on the specified video format.
        /// </summary>
        /// <param name="format">The video format containing width, height, framerate, bitrate, and other encoding parameters.</param>
        /// <returns>
        /// An instance of <see cref="IVideoEncoder"/> configured to encode video in H.264 format based on the provided video format.
        /// </returns>
        /// <remarks>
        /// This method initializes an H.264 encoder with specific parameters such as resolution,
        /// maximum framerate, bitrate, profile, and level. If the provided format is not of
        /// type <see cref="H264VideoFormat"/>, it uses default values from the input format.
        /// </remarks>
        private IVideoEncoder createH264Encoder(VideoFormat format)
        {
            // The encoder is built first because, for a plain VideoFormat, its own Profile and
            // Level are read back as init parameters.
            H264Encoder encoder = new H264Encoder(format.EncoderPrototype);

            // Only an H264VideoFormat carries a requested profile and level. Any other format gets
            // the encoder's own values, so Init leaves them as they were.
            var h264Format = format as H264VideoFormat;
            if (h264Format == null)
            {
                var initParams = new H264EncoderInitParams(format.Width, format.Height, format.MaxFramerate, format.MaxBitrate);
                initParams.Profile = encoder.Profile;
                initParams.Level = encoder.Level;

                encoder.Init(initParams);

                return encoder;
            }

            var h264InitParams = new H264EncoderInitParams(h264Format.Width, h264Format.Height, h264Format.MaxFramerate, h264Format.MaxBitrate);
            h264InitParams.Profile = h264Format.Profile;
            h264InitParams.Level = h264Format.Level;

            encoder.Init(h264InitParams);

            return encoder;
        }

        /// <summary>
        /// Creates a video decoder based on the specified video codec type and additional formatting parameters.
        /// </summary>
        /// <param name="codecType">The type of video codec for which the decoder is needed. Supported codecs include H.264, H.263 variants, and MPEG-4.</param>
        /// <param name="fmtp">Optional format-specific parameters, primarily used for the H.264 codec to configure decoder behavior.</param>
        /// <returns>
        /// An instance of an object implementing <see cref="IVideoDecoder"/>, corresponding to the specified codec type,
        /// or null if the codec type is unsupported or invalid.
        /// </returns>
        public override IVideoDecoder CreateVideoDecoder(VideoType codecType, string fmtp = "")
        {
            // H.263 and H263_1998_Ozeki share one decoder. The fmtp string reaches only the H.264
            // decoder.
            switch (codecType)
            {
                case VideoType.H264:
                    return new H264Decoder(fmtp);
                case VideoType.H263:
                case VideoType.H263_1998_Ozeki:
                    return new H263Decoder();
                case VideoType.MPEG4:
                    return new MPEG4Decoder();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates an instance of an audio encoder based on the specified audio format.
        /// </summary>
        /// <param name="format">The audio format containing parameters such as codec type, sample rate, and channels for configuring the encoder.</param>
        /// <returns>An implementation of <see cref="IAudioEncoder"/> configured to the specified format, or <c>null</c> if the format does not have a corresponding wrapper.</returns>
        /// <remarks>
        /// This method supports the creation of encoders for several audio codecs, including G.711, GSM, G.722, iLBC, G.728, G.729, Speex, MPEG-4 AAC, G.723, L16 (raw PCM), G.726, and Opus.
        /// The specific encoder implementation depends on the <paramref name="format"/> argument's <see cref="AudioFormat.AudioCodecType"/> parameter.
        /// </remarks>
        public override IAudioEncoder CreateAudioEncoder(AudioFormat format)
        {
            // Encoders and decoders share CreateWrapper; only the decoder flag changes the format
            // passed to the wrapper.
            return CreateWrapper(format);
        }

        /// <summary>
        /// Creates an instance of an audio decoder based on the provided audio format.
        /// </summary>
        /// <param name="format">The audio format containing details such as codec type, sample rate, and channel configuration.</param>
        /// <returns>An object implementing <see cref="IAudioDecoder"/> configured for the specified format, or null if no suitable decoder can be created.</returns>
        public override IAudioDecoder CreateAudioDecoder(AudioFormat format)
        {
            return CreateWrapper(format, true);
        }

        /// <summary>
        /// Creates an instance of <see cref="AudioCodeWrapper"/> based on the provided audio format and mode (encoder or decoder).
        /// </summary>
        /// <param name="format">
        /// The <see cref="AudioFormat"/> specifying the codec type, sample rate, number of channels, and encoding parameters.
        /// </param>
        /// <param name="isDecoder">
        /// A boolean indicating whether the wrapper should be created for a decoder (true) or an encoder (false).
        /// </param>
        /// <returns>
        /// An instance of <see cref="AudioCodeWrapper"/> tailored for the specified format and operation mode, or <c>null</c> if the codec type is not supported.
        /// </returns>
        /// <remarks>
        /// This method initializes the appropriate codec implementation based on the <paramref name="format"/>'s codec type.
        /// The decoder and encoder modes may require different configurations, e.g., sample rate adjustments for decoding.
        /// </remarks>
        private AudioCodeWrapper CreateWrapper(AudioFormat format, bool isDecoder = false)
        {
            ICodec codec = null;


            switch (format.AudioCodecType)
            {
                // PCML16 has no codec and returns null at once, the same result as an unsupported
                // type.
                case AudioType.PCML16:
                    return null;
                case AudioType.PCMU_ULaw:
                    codec = new CodecG711uLaw();
                    break;
                case AudioType.PCMA_ALaw:
                    codec = new CodecG711ALaw();
                    break;
                case AudioType.GSM:
                    codec = new CodecGSM();
                    break;
                case AudioType.G722:
                    codec = new CodecG722(ExAudioFormat.GetAudioCodecBitrate(format));
                    break;
                case AudioType.iLBC:
                    // Only 20 and 30 ms packetization build an iLBC codec. Any other value leaves
                    // codec null, and the method returns null.
                    if (format.PacketizationTime == 20)
                    {
                        codec = new CodeciLBC(format.PacketizationTime);
                    }
                    else if (format.PacketizationTime == 30)
                    {
                        codec = new CodeciLBC(format.PacketizationTime);
                    }
                    break;
                case AudioType.G728:
                    codec = new CodecG728();
                    break;
                case AudioType.G729:
                    codec = new CodecG729();
                    break;
                // Speex bands map to fixed rates: narrowband 8000, wideband 16000 and
                // superwideband 32000 Hz.
                case AudioType.NARROWBAND_SPEEX:
                    codec = new CodecSpeex(8000);
                    break;
                case AudioType.MPEG4_AAC:
                    codec = new MPEG4AACCodec(format.SampleRate, format.Channels, format.mpeg4_aac_conf);
                    break;
                case AudioType.G723:
                    codec = new CodecG723(ExAudioFormat.GetAudioCodecBitrate(format));
                    break;
                case AudioType.L16:
                    codec = new CodecL16(format.SampleRate, format.Channels);
                    break;
                case AudioType.G726_16:
                    codec = new CodecG726(16000);
                    break;
                case AudioType.G726_24:
                    codec = new CodecG726(24000);
                    break;
                case AudioType.G726_32:
                    codec = new CodecG726(32000);
                    break;
                case AudioType.G726_40:
                    codec = new CodecG726(40000);
                    break;
                case AudioType.WIDEBAND_SPEEX:
                    codec = new CodecSpeex(16000);
                    break;
                case AudioType.SUPERWIDEBAND_SPEEX:
                    codec = new CodecSpeex(32000);
                    break;
                case AudioType.OPUS:
                    // The factory always builds Opus with CBR, inband FEC and DTX off, so its fmtp
                    // carries none of those flags. Bitrate, channels and rate come from the
                    // negotiated format.
                    codec = new OpusCodec(bitrate: format.AudioCodecBitrate, format.Channels, format.SampleRate, cbr: false, useInbandFec: false, useDtx: false);
                    break;
                default:
                    break;
            }

            // Null here covers unknown types and iLBC with an unsupported packetization time.
            if (codec == null)
            {
                return null;
            }

            // For a decoder, the wrapper's format describes the decoded PCM output, not the
            // encoded stream: 16-bit, and 8000 Hz mono unless a case below overrides it. Encoders
            // keep the negotiated format unchanged.
            if (isDecoder)
            {
                int sampleRate = 8000;
                int channelCount = 1;
                // Types with no case here keep the 8000 Hz mono default. These include G.711, GSM,
                // G.722, G.726 (its 16-40 are kbit/s, the audio is 8 kHz), G.728, G.729, G.723 and
                // narrowband Speex.
                switch (format.AudioCodecType)
                {
                    case AudioType.MPEG4_AAC:
                        sampleRate = format.SampleRate;
                        break;
                    case AudioType.WIDEBAND_SPEEX:
                        sampleRate = 16000;
                        break;
                    case AudioType.L16:
                        sampleRate = format.SampleRate;
                        break;
                    case AudioType.SUPERWIDEBAND_SPEEX:
                        sampleRate = 32000;
                        break;
                        // Opus is the only type whose decoded output keeps the negotiated channel
                        // count; all others are reported as mono.
                        case AudioType.OPUS:
                            sampleRate = format.SampleRate;
                            channelCount = format.Channels;
                            break;
                }

                // Packetization time carries over from the negotiated format. Only the rate,
                // channel count and sample width are replaced.
                format = new AudioFormat(sampleRate, channelCount, 16, format.PacketizationTime);
            }

            return new AudioCodeWrapper(codec, format);
        }
    }
}
