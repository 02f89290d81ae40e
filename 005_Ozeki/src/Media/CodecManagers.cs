using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// Encodes PCM audio.
    /// </summary>
    public interface IAudioEncoder : IDisposable
    {
        /// <summary>The format of the encoded audio.</summary>
        AudioFormat Format { get; }

        /// <summary>Encodes one packet of PCM; null when it can't.</summary>
        byte[] Encode(byte[] pcm);
    }

    /// <summary>
    /// Decodes audio to PCM.
    /// </summary>
    public interface IAudioDecoder : IDisposable
    {
        /// <summary>The format of the decoded PCM.</summary>
        AudioFormat Format { get; }

        /// <summary>Decodes one payload; null when it can't.</summary>
        byte[] Decode(byte[] data);
    }

    /// <summary>
    /// Encodes raw pictures.
    /// </summary>
    public interface IVideoEncoder : IDisposable
    {
        /// <summary>Sets the size, frame rate and bit rate; false when the encoder can't take them.</summary>
        bool Init(OzResolution resolution, int framerate, int bitrate);

        /// <summary>Encodes one BGR24 picture; null while no coded frame is ready.</summary>
        VideoData Encode(VideoData data);
    }

    /// <summary>
    /// Decodes coded video to BGR24 pictures.
    /// </summary>
    public interface IVideoDecoder : IDisposable
    {
        /// <summary>The width of the last decoded picture.</summary>
        int CurrentWidth { get; }

        /// <summary>The height of the last decoded picture.</summary>
        int CurrentHeight { get; }

        /// <summary>Decodes a piece of coded video; null while no picture is ready.</summary>
        VideoData Decode(VideoData data);

        /// <summary>Decodes coded bytes to BGR24 bytes; null while no picture is ready.</summary>
        byte[] Decode(byte[] data);
    }

    /// <summary>
    /// A video codec whose encoder and decoder settings can be read and set.
    /// </summary>
    public interface IVideoCodecConfigurable
    {
        /// <summary>Sets the encoder's size, frame rate and bits per pixel.</summary>
        bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel);

        /// <summary>The encoder's settings.</summary>
        VideoCodecConfig GetEncoderConfig();

        /// <summary>Sets the decoder's size and frame rate.</summary>
        void SetDecoderConfig(int width, int height, double frameRate);

        /// <summary>The decoder's settings.</summary>
        VideoCodecConfig GetDecoderConfig();
    }

    /// <summary>
    /// The size and frame rate of a video codec.
    /// </summary>
    public class VideoCodecConfig
    {
        /// <summary>
        /// Creates the settings.
        /// </summary>
        public VideoCodecConfig(int width, int height, double frameRate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }

        /// <summary>The width.</summary>
        public int Width { get; private set; }

        /// <summary>The height.</summary>
        public int Height { get; private set; }

        /// <summary>Frames a second.</summary>
        public double FrameRate { get; private set; }
    }

    /// <summary>
    /// A codec with a configuration string (the AAC AudioSpecificConfig).
    /// </summary>
    public interface ICodecWithConf
    {
        /// <summary>The configuration (hex).</summary>
        string Conf { get; }
    }

    /// <summary>
    /// Creates encoders and decoders; the base creates none.
    /// </summary>
    public abstract class CodecFactoryWrapper
    {
        /// <summary>A video encoder for the format, or null.</summary>
        public virtual IVideoEncoder CreateVideoEncoder(VideoFormat format)
        {
            return null;
        }

        /// <summary>A video decoder for the codec, or null.</summary>
        public virtual IVideoDecoder CreateVideoDecoder(VideoType codecType, string fmtp = "")
        {
            return null;
        }

        /// <summary>An audio encoder for the format, or null.</summary>
        public virtual IAudioEncoder CreateAudioEncoder(AudioFormat format)
        {
            return null;
        }

        /// <summary>An audio decoder for the format, or null.</summary>
        public virtual IAudioDecoder CreateAudioDecoder(AudioFormat format)
        {
            return null;
        }
    }

    /// <summary>
    /// An audio encoder and decoder over a codec.
    /// </summary>
    public class AudioCodeWrapper : IAudioEncoder, IAudioDecoder
    {
        /// <summary>
        /// Wraps the codec; the format is the encoded one for an encoder, the PCM one for a decoder.
        /// </summary>
        public AudioCodeWrapper(ICodec codec, AudioFormat format)
        {
            Codec = codec;
            Format = format;
        }

        /// <summary>The codec.</summary>
        public ICodec Codec { get; private set; }

        /// <summary>The format of the wrapper.</summary>
        public AudioFormat Format { get; private set; }

        /// <summary>Encodes one packet of PCM.</summary>
        public byte[] Encode(byte[] pcm)
        {
            return Codec.Encode(pcm);
        }

        /// <summary>Decodes one payload.</summary>
        public byte[] Decode(byte[] data)
        {
            return Codec.Decode(data);
        }

        /// <summary>Frees the codec when it holds resources.</summary>
        public void Dispose()
        {
            (Codec as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Keeps the codec factories by payload type and which of them are enabled.
    /// </summary>
    public interface ICodecFactoryManager
    {
        /// <summary>The factories that are registered and enabled, by payload type.</summary>
        IDictionary<int, ICodecFactory> GetEnabledCodecFactories();
    }

    /// <summary>
    /// The base of codec managers: factories are added by payload type and enabled one by one.
    /// </summary>
    public abstract class SelectableCodecManagerWrapper : ICodecFactoryManager
    {
        private readonly Dictionary<int, ICodecFactory> _factories = new Dictionary<int, ICodecFactory>();
        private readonly List<int> _enabled = new List<int>();

        /// <summary>
        /// Registers (or replaces) the factory of a payload type.
        /// </summary>
        protected void AddCodecFactory(int payloadType, ICodecFactory factory)
        {
            _factories[payloadType] = factory;
        }

        /// <summary>
        /// Enables a payload type (it counts only once a factory is registered for it).
        /// </summary>
        protected void EnableCodec(int payloadType)
        {
            if (!_enabled.Contains(payloadType))
            {
                _enabled.Add(payloadType);
            }
        }

        /// <summary>
        /// The factories that are registered and enabled, by payload type, in the order enabled.
        /// </summary>
        public IDictionary<int, ICodecFactory> GetEnabledCodecFactories()
        {
            return _enabled.Where(_factories.ContainsKey).ToDictionary(pt => pt, pt => _factories[pt]);
        }
    }
}
