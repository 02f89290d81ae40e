// Stands in for the maker's native FFmpeg wrapper (MPEG4NativeLib over avcodec-57), which can't be
// had: the video encoder and the media multiplexer functions the 005 media files call, and the
// video decoder functions of the H.264 and H.263 wrappers. The work is handed on to Debian's FFmpeg
// 5.1 (libavcodec59 with libx264 and libvpx, libavformat59's WebM muxer; see FFmpeg.cs).

using System;
using System.Runtime.InteropServices;
using Ozeki.Common;
using Ozeki.Common.CommonNativeDelegates;
using static Ozeki.Media.NativeAPI;

namespace Ozeki.Common.CommonNativeDelegates
{
    /// <summary>
    /// Takes bytes the native muxer writes: (opaque, data, size) → bytes taken.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FFMPEGWriteDelegate(IntPtr obj, IntPtr data, int size);
}

namespace Ozeki.Media
{
    /// <summary>
    /// The codecs of the native wrapper.
    /// </summary>
    internal enum OzNativeCodec
    {
        /// <summary>VP8 (a muxer stream).</summary>
        VP8,
        /// <summary>The VP8 encoder (libvpx).</summary>
        VP8Encoder,
        /// <summary>Opus (a muxer stream).</summary>
        Opus,
        /// <summary>H.264 (libx264 encoder, FFmpeg decoder).</summary>
        H264,
        /// <summary>H.263 (RFC 2190 sizes).</summary>
        H263,
        /// <summary>H.263+ (H.263-1998).</summary>
        H263Plus,
    }

    /// <summary>
    /// Encoder settings handed to the native encoder; -1 (or null) leaves FFmpeg's default.
    /// </summary>
    internal class OzNativeCodecParameters
    {
        public int flags = -1;
        public int gop_size = -1;
        public int keyint_min = -1;
        public int slices = -1;
        public int thread_type = -1;
        public int thread_count = -1;
        public int qmin = -1;
        public int qmax = -1;
        public int rc_buffer_size = -1;
        public int rc_initial_buffer_occupancy = -1;
        /// <summary>Codec-private options, "name=value;name=value".</summary>
        public string priv_data;

        /// <summary>Settings that leave every default.</summary>
        public static OzNativeCodecParameters CreateEmptyParams()
        {
            return new OzNativeCodecParameters();
        }
    }

    /// <summary>
    /// A decoded picture: BGR24 bytes owned by the decoder until its next call.
    /// </summary>
    internal struct VideoPacket
    {
        public IntPtr DataPtr;
        public int DataSize;
        public int Width;
        public int Height;
        public double FrameRate;
    }

    /// <summary>
    /// What the decoder learnt of the stream at its start.
    /// </summary>
    public class VideoStreamInfo
    {
        /// <summary>The picture width.</summary>
        public int Width;

        /// <summary>The picture height.</summary>
        public int Height;
    }

    /// <summary>
    /// The codec a decoder is set up for.
    /// </summary>
    internal class VideoCodecInfo
    {
        public int CodecType;
    }

    /// <summary>
    /// Makes decoder settings.
    /// </summary>
    internal static class CodecInfoHelper
    {
        /// <summary>The default settings of a codec type (0: MPEG-4).</summary>
        public static VideoCodecInfo CreateDefaultCodecInfo(int codecType)
        {
            return new VideoCodecInfo { CodecType = codecType };
        }
    }

    /// <summary>
    /// The stand-in of the native wrapper's functions.
    /// </summary>
    internal class OzNativeCodecApi
    {
        /// <summary>The wrapper.</summary>
        public static OzNativeCodecApi Instance { get; } = new OzNativeCodecApi();

        private static StatusCode Status(bool ok)
        {
            return ok ? StatusCode.OK : StatusCode.FAILED;
        }

        private static string EncoderName(OzNativeCodec codec)
        {
            switch (codec)
            {
                case OzNativeCodec.H264: return "libx264";
                case OzNativeCodec.H263: return "h263";
                case OzNativeCodec.H263Plus: return "h263p";
                default: return "libvpx";
            }
        }

        /// <summary>Creates a video encoder (opened by InitNativeVideoEncoder); zero when FFmpeg has none.</summary>
        public IntPtr CreateNativeVideoEncoder(OzNativeCodec codec)
        {
            try
            {
                return Handle(new AvVideoCoder(EncoderName(codec), true));
            }
            catch (InvalidOperationException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>Frees a video encoder.</summary>
        public void ReleaseNativeVideoEncoder(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Opens the encoder with a size, frame rate, bit rate and settings.</summary>
        public StatusCode InitNativeVideoEncoder(IntPtr handle, int width, int height, int fps, int bitrate, int reserved1, int reserved2, OzNativeCodecParameters parameters)
        {
            AvVideoCoder coder = Target<AvVideoCoder>(handle);
            coder.SetFormat(width, height, fps, bitrate);
            parameters = parameters ?? OzNativeCodecParameters.CreateEmptyParams();
            SetIfGiven(coder, "flags", parameters.flags);
            SetIfGiven(coder, "g", parameters.gop_size);
            SetIfGiven(coder, "keyint_min", parameters.keyint_min);
            SetIfGiven(coder, "slices", parameters.slices);
            SetIfGiven(coder, "thread_type", parameters.thread_type);
            SetIfGiven(coder, "threads", parameters.thread_count);
            SetIfGiven(coder, "qmin", parameters.qmin);
            SetIfGiven(coder, "qmax", parameters.qmax);
            SetIfGiven(coder, "bufsize", parameters.rc_buffer_size);
            SetIfGiven(coder, "rc_init_occupancy", parameters.rc_initial_buffer_occupancy);
            // Options a codec does not know are left out, as FFmpeg's own tools do with a warning.
            foreach (string option in (parameters.priv_data ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = option.Split('=', 2);
                coder.SetOption(pair[0], pair.Length > 1 ? pair[1] : "1");
            }
            coder.SetOption("lag-in-frames", 0);
            coder.SetOption("tune", "zerolatency");
            return Status(coder.Open());
        }

        private static void SetIfGiven(AvVideoCoder coder, string name, int value)
        {
            if (value >= 0)
            {
                coder.SetOption(name, value);
            }
        }

        /// <summary>Encodes one BGR24 picture; fails while the encoder holds the frame back.</summary>
        public StatusCode NativeVideoEncode(IntPtr handle, byte[] data, int length, out IntPtr outData, out int outLength, out long timestamp)
        {
            AvVideoCoder coder = Target<AvVideoCoder>(handle);
            byte[] coded = coder.Encode(data, out timestamp);
            outData = coded == null ? IntPtr.Zero : coder.Output(coded);
            outLength = coded == null ? 0 : coded.Length;
            return Status(coded != null);
        }

        /// <summary>Creates and opens a video decoder with the stream's setup bytes (may be null).</summary>
        public IntPtr CreateNativeVideoDecoder(OzNativeCodec codec, byte[] extradata)
        {
            try
            {
                var coder = new AvVideoCoder(codec == OzNativeCodec.H264 ? "h264" : "h263", false, extradata);
                if (coder.Open())
                {
                    return Handle(coder);
                }
                coder.Dispose();
            }
            catch (InvalidOperationException)
            {
            }
            return IntPtr.Zero;
        }

        /// <summary>Frees a video decoder.</summary>
        public void ReleaseNativeVideoDecoder(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Decodes coded video to a BGR24 picture; fails while no picture is ready.</summary>
        public StatusCode NativeVideoDecode(IntPtr handle, byte[] data, int length, out IntPtr outData, out int outLength, out int width, out int height)
        {
            AvVideoCoder coder = Target<AvVideoCoder>(handle);
            byte[] picture = coder.Decode(data, length);
            outData = picture == null ? IntPtr.Zero : coder.Output(picture);
            outLength = picture == null ? 0 : picture.Length;
            width = coder.Width;
            height = coder.Height;
            return Status(picture != null);
        }

        /// <summary>Creates a media multiplexer.</summary>
        public IntPtr CreateMediaMultiplexer()
        {
            return Handle(new AvMuxer());
        }

        /// <summary>Finishes and frees a multiplexer (writes the container's trailer).</summary>
        public void ReleaseMediaMultiplexer(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Sets the container format (e.g. "webm").</summary>
        public StatusCode InitMMFormat(IntPtr handle, string format)
        {
            return Status(Target<AvMuxer>(handle).InitFormat(format));
        }

        /// <summary>Adds the video stream.</summary>
        public StatusCode InitMMVideoStream(IntPtr handle, int width, int height, double fps, int bitrate, OzNativeCodec codec)
        {
            return Status(codec == OzNativeCodec.VP8 && Target<AvMuxer>(handle).AddVideo(width, height, bitrate));
        }

        /// <summary>Adds the audio stream.</summary>
        public StatusCode InitMMAudioStream(IntPtr handle, int sampleRate, int channels, int bitrate, OzNativeCodec codec)
        {
            return Status(codec == OzNativeCodec.Opus && Target<AvMuxer>(handle).AddAudio(sampleRate, channels, bitrate));
        }

        /// <summary>Writes to a file.</summary>
        public StatusCode OpenFileForMM(IntPtr handle, string path)
        {
            return Status(Target<AvMuxer>(handle).OpenFile(path));
        }

        /// <summary>Writes through a callback.</summary>
        public StatusCode OpenVirtualOutForMM(IntPtr handle, FFMPEGWriteDelegate write)
        {
            return Status(Target<AvMuxer>(handle).OpenCallback(write));
        }

        /// <summary>Writes a VP8 frame at a time in milliseconds.</summary>
        public StatusCode MMWriteEncodedVideo(IntPtr handle, byte[] data, int length, long pts)
        {
            return Status(Target<AvMuxer>(handle).WriteVideo(data, length, pts));
        }

        /// <summary>Writes an Opus packet at a time in milliseconds.</summary>
        public StatusCode MMWriteEncodedAudio(IntPtr handle, byte[] data, int length, long timestamp)
        {
            return Status(Target<AvMuxer>(handle).WriteAudio(data, length, timestamp));
        }
    }
}
