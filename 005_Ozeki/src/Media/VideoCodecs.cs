using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// The base of the native video encoders: BGR24 pictures in, coded frames out.
    /// </summary>
    public abstract class NativeVideoEncoderBase : IVideoEncoder
    {
        private readonly object _sync = new object();
        private readonly VideoType _videoType;
        private SafeHandle _codecHandle;
        private VideoFormat _format;
        private bool _initialized;

        internal NativeVideoEncoderBase(OzNativeCodec codec, VideoType videoType)
        {
            _videoType = videoType;
            IntPtr handle = OzNativeCodecApi.Instance.CreateNativeVideoEncoder(codec);
            if (handle == IntPtr.Zero)
            {
                throw new VoIPException(StatusCode.CODEC_INITIALIZE_FAILED, videoType + " encoder initialization has failed.");
            }
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(handle, OzNativeCodecApi.Instance.ReleaseNativeVideoEncoder, this);
        }

        /// <summary>The width set by Init.</summary>
        public int CurrentWidth { get; private set; }

        /// <summary>The height set by Init.</summary>
        public int CurrentHeight { get; private set; }

        /// <summary>The frame rate set by Init.</summary>
        public double FrameRate { get; private set; }

        /// <summary>Codec settings made before the encoder opens.</summary>
        internal virtual OzNativeCodecParameters CreateParameters()
        {
            return OzNativeCodecParameters.CreateEmptyParams();
        }

        /// <summary>
        /// Opens the encoder; it can be opened once.
        /// </summary>
        public bool Init(OzResolution resolution, int framerate, int bitrate)
        {
            lock (_sync)
            {
                if (_initialized)
                {
                    return false;
                }
                StatusCode status = _codecHandle.WithHandle(h => OzNativeCodecApi.Instance.InitNativeVideoEncoder(h, resolution.Width, resolution.Height, framerate, bitrate, 0, 0, CreateParameters()));
                _initialized = status == StatusCode.OK;
                CurrentWidth = resolution.Width;
                CurrentHeight = resolution.Height;
                FrameRate = framerate;
                _format = new VideoFormat(_videoType, framerate, resolution, OzPixelFormat.BGR24) { MaxBitrate = bitrate };
                return _initialized;
            }
        }

        /// <summary>
        /// Encodes one BGR24 picture of the size set; null while none is coded.
        /// </summary>
        public byte[] Encode(byte[] data)
        {
            lock (_sync)
            {
                if (!_initialized || _codecHandle == null)
                {
                    return null;
                }
                IntPtr output = IntPtr.Zero;
                int length = 0;
                StatusCode status = _codecHandle.WithHandle(h => OzNativeCodecApi.Instance.NativeVideoEncode(h, data, data.Length, out output, out length, out long _));
                if (status != StatusCode.OK)
                {
                    return null;
                }
                byte[] coded = new byte[length];
                Marshal.Copy(output, coded, 0, length);
                return coded;
            }
        }

        /// <summary>
        /// Encodes one picture; the coded frame keeps its time stamp.
        /// </summary>
        public VideoData Encode(VideoData data)
        {
            byte[] coded = Encode(data.Data);
            return coded == null ? null : new VideoData(_format, coded, data.Timestamp);
        }

        /// <summary>
        /// Frees the encoder.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                _codecHandle?.Dispose();
                _codecHandle = null;
                _initialized = false;
            }
        }
    }

    /// <summary>
    /// The settings of an H.264 encoder.
    /// </summary>
    public class H264EncoderInitParams
    {
        /// <summary>
        /// Creates the settings.
        /// </summary>
        public H264EncoderInitParams(int width, int height, double frameRate, int bitrate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
            Bitrate = bitrate;
        }

        /// <summary>The width.</summary>
        public int Width { get; private set; }

        /// <summary>The height.</summary>
        public int Height { get; private set; }

        /// <summary>Frames a second.</summary>
        public double FrameRate { get; private set; }

        /// <summary>Bits a second.</summary>
        public int Bitrate { get; private set; }

        /// <summary>The profile_idc (66 baseline, 77 main, 100 high).</summary>
        public int Profile { get; set; }

        /// <summary>The level_idc (e.g. 31).</summary>
        public int Level { get; set; }
    }

    /// <summary>
    /// The H.264 encoder (Annex B byte stream).
    /// </summary>
    public class H264Encoder : NativeVideoEncoderBase
    {
        /// <summary>
        /// Creates the encoder; a prototype of the same type lends its profile and level.
        /// </summary>
        public H264Encoder(object prototype = null) : base(OzNativeCodec.H264, VideoType.H264)
        {
            H264Encoder other = prototype as H264Encoder;
            Profile = other != null ? other.Profile : 66;
            Level = other != null ? other.Level : 31;
        }

        /// <summary>The profile_idc.</summary>
        public int Profile { get; private set; }

        /// <summary>The level_idc.</summary>
        public int Level { get; private set; }

        /// <summary>
        /// Opens the encoder with the settings.
        /// </summary>
        public bool Init(H264EncoderInitParams initParams)
        {
            Profile = initParams.Profile;
            Level = initParams.Level;
            return Init(new OzResolution(initParams.Width, initParams.Height), (int)Math.Round(initParams.FrameRate), initParams.Bitrate);
        }

        internal override OzNativeCodecParameters CreateParameters()
        {
            var parameters = OzNativeCodecParameters.CreateEmptyParams();
            string profile = Profile >= 100 ? "high" : Profile >= 77 ? "main" : "baseline";
            parameters.priv_data = "preset=ultrafast;profile=" + profile + ";level=" + (Level / 10) + "." + (Level % 10);
            return parameters;
        }
    }

    /// <summary>
    /// The H.263 encoder: H.263 (1996, RFC 2190 picture sizes) or H.263+ (1998).
    /// </summary>
    public class H263Encoder : NativeVideoEncoderBase
    {
        /// <summary>
        /// Creates an H.263 (1996) encoder.
        /// </summary>
        public H263Encoder() : this(VideoType.H263)
        {
        }

        /// <summary>
        /// Creates the encoder of that H.263 version.
        /// </summary>
        public H263Encoder(VideoType videoType) : base(videoType == VideoType.H263 ? OzNativeCodec.H263 : OzNativeCodec.H263Plus, videoType)
        {
        }

        /// <summary>
        /// Opens the encoder; the bit rate is width × height × frame rate × bits per pixel.
        /// </summary>
        public bool Init(int width, int height, double frameRate, double bitsPerPixel)
        {
            return Init(new OzResolution(width, height), (int)Math.Round(frameRate), (int)(width * height * frameRate * bitsPerPixel));
        }
    }

    /// <summary>
    /// The base of the native video decoders: coded frames in, BGR24 pictures out.
    /// </summary>
    public abstract class NativeVideoDecoderBase : IVideoDecoder
    {
        private readonly object _sync = new object();
        private readonly VideoType _videoType;
        private SafeHandle _codecHandle;

        internal NativeVideoDecoderBase(OzNativeCodec codec, VideoType videoType, byte[] extradata)
        {
            _videoType = videoType;
            IntPtr handle = OzNativeCodecApi.Instance.CreateNativeVideoDecoder(codec, extradata);
            if (handle == IntPtr.Zero)
            {
                throw new VoIPException(StatusCode.CODEC_INITIALIZE_FAILED, videoType + " decoder initialization has failed.");
            }
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(handle, OzNativeCodecApi.Instance.ReleaseNativeVideoDecoder, this);
        }

        /// <summary>The width of the last picture.</summary>
        public int CurrentWidth { get; private set; }

        /// <summary>The height of the last picture.</summary>
        public int CurrentHeight { get; private set; }

        /// <summary>
        /// Decodes coded bytes; the BGR24 picture, or null while none is ready.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            lock (_sync)
            {
                if (_codecHandle == null || data == null || data.Length == 0)
                {
                    return null;
                }
                IntPtr output = IntPtr.Zero;
                int length = 0, width = 0, height = 0;
                StatusCode status = _codecHandle.WithHandle(h => OzNativeCodecApi.Instance.NativeVideoDecode(h, data, data.Length, out output, out length, out width, out height));
                if (status != StatusCode.OK)
                {
                    return null;
                }
                CurrentWidth = width;
                CurrentHeight = height;
                byte[] picture = new byte[length];
                Marshal.Copy(output, picture, 0, length);
                return picture;
            }
        }

        /// <summary>
        /// Decodes a piece of coded video to a raw picture with its time stamp.
        /// </summary>
        public VideoData Decode(VideoData data)
        {
            byte[] picture = Decode(data.Data);
            if (picture == null)
            {
                return null;
            }
            var format = new VideoFormat(VideoType.RAW, data.Format.MaxFramerate, new OzResolution(CurrentWidth, CurrentHeight), OzPixelFormat.BGR24);
            return new VideoData(format, picture, data.Timestamp);
        }

        /// <summary>
        /// Frees the decoder.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                _codecHandle?.Dispose();
                _codecHandle = null;
            }
        }
    }

    /// <summary>
    /// The H.264 decoder. The SDP fmtp's sprop-parameter-sets (SPS and PPS) set it up.
    /// </summary>
    public class H264Decoder : NativeVideoDecoderBase
    {
        /// <summary>
        /// Creates the decoder for the stream of that fmtp (may be empty).
        /// </summary>
        public H264Decoder(string fmtp) : base(OzNativeCodec.H264, VideoType.H264, ParameterSets(fmtp))
        {
        }

        // sprop-parameter-sets=<base64 SPS>,<base64 PPS> as an Annex B byte stream.
        private static byte[] ParameterSets(string fmtp)
        {
            var bytes = new List<byte>();
            foreach (string part in (fmtp ?? "").Split(';'))
            {
                string[] pair = part.Trim().Split('=', 2);
                if (pair.Length < 2 || !pair[0].Equals("sprop-parameter-sets", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (string set in pair[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    bytes.AddRange(new byte[] { 0, 0, 0, 1 });
                    bytes.AddRange(Convert.FromBase64String(set.Trim()));
                }
            }
            return bytes.Count > 0 ? bytes.ToArray() : null;
        }
    }

    /// <summary>
    /// The H.263 decoder (H.263 and H.263+).
    /// </summary>
    public class H263Decoder : NativeVideoDecoderBase
    {
        /// <summary>
        /// Creates the decoder.
        /// </summary>
        public H263Decoder() : base(OzNativeCodec.H263, VideoType.H263, null)
        {
        }
    }

    /// <summary>
    /// The H.264 codec of a camera stream: the coded frames pass through unchanged (decoding is
    /// done by an <see cref="H264Decoder"/> downstream).
    /// </summary>
    public class CodecH264 : ICodec
    {
        private readonly string _fmtp;

        /// <summary>
        /// Creates the codec with the stream's fmtp (may be null).
        /// </summary>
        public CodecH264(string fmtp = null)
        {
            _fmtp = fmtp;
        }

        /// <summary>Returns the frame unchanged.</summary>
        public byte[] Encode(byte[] data)
        {
            return data;
        }

        /// <summary>Returns the frame unchanged.</summary>
        public byte[] Decode(byte[] data)
        {
            return data;
        }

        /// <summary>H264.</summary>
        public string Description => "H264";

        /// <summary>The 90 kHz video clock.</summary>
        public int SampleRate => 90000;

        /// <summary>H.264.</summary>
        public CodecPayloadType PayloadType => CodecPayloadType.H264;

        /// <summary>Video.</summary>
        public MediaType MediaType => MediaType.Video;

        /// <summary>H264.</summary>
        public string EncodingName => "H264";

        /// <summary>One.</summary>
        public int Channels => 1;

        /// <summary>20 ms.</summary>
        public int PacketizationTime => 20;

        /// <summary>Not fixed (0).</summary>
        public int Bitrate => 0;

        /// <summary>The stream's fmtp.</summary>
        public string GetFmtp()
        {
            return _fmtp;
        }
    }

    /// <summary>
    /// Creates the H.264 codec.
    /// </summary>
    internal class CodecFactoryH264 : ICodecFactory
    {
        public CodecPayloadType PayloadType => CodecPayloadType.H264;

        public string EncodingName => "H264";

        public ICodec CreateCodec()
        {
            return new CodecH264();
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return new CodecH264(fmtpString);
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)PayloadType, EncodingName, 90000, 1, GetMediaType(), 0, 0, GetFmtpValue());
        }

        public MediaType GetMediaType()
        {
            return MediaType.Video;
        }

        public string GetFmtpValue()
        {
            return "profile-level-id=42e01f;packetization-mode=1";
        }
    }
}
