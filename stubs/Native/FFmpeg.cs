// Part of the stand-in for the maker's native codec libraries (see NativeAPI.cs and
// OzNativeCodecApi.cs): hands the codec and container work on to Debian's FFmpeg 5.1 libraries
// (libavcodec59, libavutil57, libavformat59) through plain P/Invoke. The field offsets are those of
// the FFmpeg 5.1 structures on 64-bit systems.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ozeki.Common.CommonNativeDelegates;

namespace Ozeki.Media
{
    /// <summary>
    /// The FFmpeg 5.1 functions and structure offsets the stand-in uses.
    /// </summary>
    internal static class Av
    {
        private const string Codec = "libavcodec.so.59";
        private const string Util = "libavutil.so.57";
        private const string Format = "libavformat.so.59";

        public const int EAGAIN = -11;
        public const int PixYuv420p = 0;
        public const int SampleS16 = 1;

        // AVFrame
        public const int FrameData = 0, FrameLinesize = 64, FrameWidth = 104, FrameHeight = 108, FrameNbSamples = 112,
            FrameFormat = 116, FramePts = 136, FrameSampleRate = 208, FrameChLayout = 448;
        // AVPacket
        public const int PacketPts = 8, PacketDts = 16, PacketData = 24, PacketSize = 32, PacketStreamIndex = 36, PacketFlags = 40;
        // AVCodecContext
        public const int CtxBitRate = 56, CtxExtradata = 88, CtxExtradataSize = 96, CtxTimeBase = 100, CtxWidth = 116,
            CtxHeight = 120, CtxPixFmt = 136, CtxSampleRate = 352, CtxSampleFmt = 360, CtxFrameSize = 364,
            CtxBitsPerCodedSample = 624, CtxFramerate = 712, CtxChLayout = 920;
        // AVFormatContext, AVStream, AVCodecParameters
        public const int FmtPb = 32, FmtFlags = 96, StreamTimeBase = 16, StreamCodecpar = 208;
        public const int ParType = 0, ParId = 4, ParExtradata = 16, ParExtradataSize = 24, ParBitRate = 32, ParWidth = 56, ParHeight = 60,
            ParSampleRate = 116, ParChLayout = 144;

        [DllImport(Codec)] public static extern IntPtr avcodec_find_encoder_by_name(string name);
        [DllImport(Codec)] public static extern IntPtr avcodec_find_decoder_by_name(string name);
        [DllImport(Codec)] public static extern IntPtr avcodec_alloc_context3(IntPtr codec);
        [DllImport(Codec)] public static extern int avcodec_open2(IntPtr ctx, IntPtr codec, IntPtr options);
        [DllImport(Codec)] public static extern void avcodec_free_context(ref IntPtr ctx);
        [DllImport(Codec)] public static extern int avcodec_send_frame(IntPtr ctx, IntPtr frame);
        [DllImport(Codec)] public static extern int avcodec_receive_packet(IntPtr ctx, IntPtr packet);
        [DllImport(Codec)] public static extern int avcodec_send_packet(IntPtr ctx, IntPtr packet);
        [DllImport(Codec)] public static extern int avcodec_receive_frame(IntPtr ctx, IntPtr frame);
        [DllImport(Codec)] public static extern void avcodec_flush_buffers(IntPtr ctx);
        [DllImport(Codec)] public static extern IntPtr av_packet_alloc();
        [DllImport(Codec)] public static extern void av_packet_free(ref IntPtr packet);
        [DllImport(Codec)] public static extern int av_new_packet(IntPtr packet, int size);
        [DllImport(Codec)] public static extern void av_packet_unref(IntPtr packet);
        [DllImport(Util)] public static extern IntPtr av_frame_alloc();
        [DllImport(Util)] public static extern void av_frame_free(ref IntPtr frame);
        [DllImport(Util)] public static extern int av_frame_get_buffer(IntPtr frame, int align);
        [DllImport(Util)] public static extern int av_opt_set(IntPtr obj, string name, string value, int searchFlags);
        [DllImport(Util)] public static extern int av_opt_set_int(IntPtr obj, string name, long value, int searchFlags);
        [DllImport(Util)] public static extern void av_channel_layout_default(IntPtr layout, int channels);
        [DllImport(Util)] public static extern IntPtr av_mallocz(UIntPtr size);
        [DllImport(Util)] public static extern void av_free(IntPtr ptr);
        [DllImport(Format)] public static extern int avformat_alloc_output_context2(out IntPtr ctx, IntPtr oformat, string formatName, string fileName);
        [DllImport(Format)] public static extern IntPtr avformat_new_stream(IntPtr ctx, IntPtr codec);
        [DllImport(Format)] public static extern int avio_open(IntPtr pbField, string url, int flags);
        [DllImport(Format)] public static extern IntPtr avio_alloc_context(IntPtr buffer, int bufferSize, int writeFlag, IntPtr opaque, IntPtr read, FFMPEGWriteDelegate write, IntPtr seek);
        [DllImport(Format)] public static extern void avio_flush(IntPtr pb);
        [DllImport(Format)] public static extern int avio_closep(IntPtr pbField);
        [DllImport(Format)] public static extern void avio_context_free(IntPtr pbField);
        [DllImport(Format)] public static extern int avformat_write_header(IntPtr ctx, IntPtr options);
        [DllImport(Format)] public static extern int av_interleaved_write_frame(IntPtr ctx, IntPtr packet);
        [DllImport(Format)] public static extern int av_write_trailer(IntPtr ctx);
        [DllImport(Format)] public static extern void avformat_free_context(IntPtr ctx);

        /// <summary>Copies bytes into memory FFmpeg owns, with the padding it reads past the end.</summary>
        public static IntPtr CopyPadded(byte[] data)
        {
            IntPtr buffer = av_mallocz((UIntPtr)(data.Length + 64));
            Marshal.Copy(data, 0, buffer, data.Length);
            return buffer;
        }

        /// <summary>Sets the codec-specific setup bytes of a codec context.</summary>
        public static void SetExtradata(IntPtr ctx, byte[] extradata)
        {
            if (extradata != null && extradata.Length > 0)
            {
                Marshal.WriteIntPtr(ctx, CtxExtradata, CopyPadded(extradata));
                Marshal.WriteInt32(ctx, CtxExtradataSize, extradata.Length);
            }
        }

        /// <summary>The bytes of a packet.</summary>
        public static byte[] PacketBytes(IntPtr packet)
        {
            byte[] bytes = new byte[Marshal.ReadInt32(packet, PacketSize)];
            Marshal.Copy(Marshal.ReadIntPtr(packet, PacketData), bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>A new packet holding a copy of the bytes.</summary>
        public static IntPtr NewPacket(byte[] data, int length)
        {
            IntPtr packet = av_packet_alloc();
            av_new_packet(packet, length);
            Marshal.Copy(data, 0, Marshal.ReadIntPtr(packet, PacketData), length);
            return packet;
        }
    }

    /// <summary>
    /// One FFmpeg codec context: an encoder or a decoder of audio or video.
    /// </summary>
    internal abstract class AvCoder : IDisposable
    {
        protected IntPtr _ctx;
        protected IntPtr _codec;
        private IntPtr _output;
        private int _outputSize;

        protected AvCoder(string name, bool encoder)
        {
            _codec = encoder ? Av.avcodec_find_encoder_by_name(name) : Av.avcodec_find_decoder_by_name(name);
            if (_codec == IntPtr.Zero)
            {
                throw new InvalidOperationException("FFmpeg has no " + (encoder ? "encoder " : "decoder ") + name + ".");
            }
            _ctx = Av.avcodec_alloc_context3(_codec);
        }

        /// <summary>Sets an option of the codec context (or of the codec itself).</summary>
        public bool SetOption(string name, string value)
        {
            return Av.av_opt_set(_ctx, name, value, 1) >= 0;
        }

        /// <summary>Sets an integer option of the codec context (or of the codec itself).</summary>
        public bool SetOption(string name, long value)
        {
            return Av.av_opt_set_int(_ctx, name, value, 1) >= 0;
        }

        /// <summary>Opens the codec with the settings made; false when FFmpeg refuses them.</summary>
        public bool Open()
        {
            return Av.avcodec_open2(_ctx, _codec, IntPtr.Zero) >= 0;
        }

        /// <summary>The raw codec context.</summary>
        public IntPtr Context => _ctx;

        /// <summary>
        /// Copies bytes into the coder's output buffer (kept until the next call) and returns it.
        /// </summary>
        public IntPtr Output(byte[] data)
        {
            if (_outputSize < data.Length)
            {
                Marshal.FreeHGlobal(_output);
                _output = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
                _outputSize = data.Length;
            }
            Marshal.Copy(data, 0, _output, data.Length);
            return _output;
        }

        /// <summary>Encoded packets until the encoder wants more input.</summary>
        protected List<byte[]> ReceivePackets()
        {
            var packets = new List<byte[]>();
            IntPtr packet = Av.av_packet_alloc();
            while (Av.avcodec_receive_packet(_ctx, packet) >= 0)
            {
                packets.Add(Av.PacketBytes(packet));
                Av.av_packet_unref(packet);
            }
            Av.av_packet_free(ref packet);
            return packets;
        }

        /// <summary>Sends one coded piece to the decoder and hands each frame it returns to the callback.</summary>
        protected void DecodePacket(byte[] data, int length, Action<IntPtr> onFrame)
        {
            IntPtr packet = Av.NewPacket(data, length);
            int sent = Av.avcodec_send_packet(_ctx, packet);
            Av.av_packet_free(ref packet);
            if (sent < 0 && sent != Av.EAGAIN)
            {
                return;
            }
            IntPtr frame = Av.av_frame_alloc();
            while (Av.avcodec_receive_frame(_ctx, frame) >= 0)
            {
                onFrame(frame);
            }
            Av.av_frame_free(ref frame);
        }

        /// <summary>Frees the codec context and the output buffer.</summary>
        public void Dispose()
        {
            if (_ctx != IntPtr.Zero)
            {
                Av.avcodec_free_context(ref _ctx);
            }
            Marshal.FreeHGlobal(_output);
            _output = IntPtr.Zero;
            _outputSize = 0;
        }
    }

    /// <summary>
    /// An audio encoder or decoder on 16-bit PCM. The encoder gathers samples until it has a frame
    /// of the codec's size.
    /// </summary>
    internal class AvAudioCoder : AvCoder
    {
        private readonly List<byte> _pending = new List<byte>();
        private readonly int _channels;
        private readonly int _frameSamples;
        private long _pts;

        /// <summary>
        /// Creates the coder; bitsPerCodedSample is for the decoders that need it (G.726, G.722);
        /// frameSamples, when given, is the frame an encoder that takes small frames is fed.
        /// </summary>
        public AvAudioCoder(string name, bool encoder, int sampleRate, int channels, int bitRate, int bitsPerCodedSample = 0, byte[] extradata = null, int frameSamples = 0)
            : base(name, encoder)
        {
            _channels = channels;
            _frameSamples = frameSamples;
            Marshal.WriteInt32(_ctx, Av.CtxSampleRate, sampleRate);
            Marshal.WriteInt32(_ctx, Av.CtxSampleFmt, Av.SampleS16);
            // With a time base of 1/sampleRate, one pts step is one sample. At 48000 Hz with
            // 960-sample frames, Encode stamps the frames with pts 0, 960, 1920 and so on.
            Marshal.WriteInt32(_ctx, Av.CtxTimeBase, 1);
            Marshal.WriteInt32(_ctx, Av.CtxTimeBase + 4, sampleRate);
            Marshal.WriteInt32(_ctx, Av.CtxBitsPerCodedSample, bitsPerCodedSample);
            Marshal.WriteInt64(_ctx, Av.CtxBitRate, bitRate);
            Av.av_channel_layout_default(_ctx + Av.CtxChLayout, channels);
            Av.SetExtradata(_ctx, extradata);
        }

        /// <summary>
        /// Encodes PCM; returns the packets finished so far, joined (empty while gathering).
        /// </summary>
        public byte[] Encode(byte[] pcm, int length)
        {
            for (int i = 0; i < length; i++)
            {
                _pending.Add(pcm[i]);
            }
            int frameSize = _frameSamples > 0 ? _frameSamples : Marshal.ReadInt32(_ctx, Av.CtxFrameSize);
            // When neither frameSamples nor the codec's frame_size gives a size, every whole
            // sample pending so far makes up one frame. For example, with 2 channels and 1001
            // pending bytes, 1001 / 2 / 2 = 250 samples, so 1000 bytes are sent and 1 byte waits
            // for the next call.
            int frameBytes = (frameSize > 0 ? frameSize : _pending.Count / 2 / _channels) * 2 * _channels;
            var output = new List<byte>();
            while (frameBytes > 0 && _pending.Count >= frameBytes)
            {
                IntPtr frame = Av.av_frame_alloc();
                Marshal.WriteInt32(frame, Av.FrameNbSamples, frameBytes / 2 / _channels);
                Marshal.WriteInt32(frame, Av.FrameFormat, Av.SampleS16);
                Marshal.WriteInt32(frame, Av.FrameSampleRate, Marshal.ReadInt32(_ctx, Av.CtxSampleRate));
                Av.av_channel_layout_default(frame + Av.FrameChLayout, _channels);
                Av.av_frame_get_buffer(frame, 0);
                Marshal.Copy(_pending.GetRange(0, frameBytes).ToArray(), 0, Marshal.ReadIntPtr(frame, Av.FrameData), frameBytes);
                _pending.RemoveRange(0, frameBytes);
                Marshal.WriteInt64(frame, Av.FramePts, _pts);
                _pts += frameBytes / 2 / _channels;
                Av.avcodec_send_frame(_ctx, frame);
                Av.av_frame_free(ref frame);
                foreach (byte[] packet in ReceivePackets())
                {
                    output.AddRange(packet);
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Decodes one coded piece into interleaved 16-bit PCM (empty while the decoder waits).
        /// </summary>
        public byte[] Decode(byte[] data, int length)
        {
            var output = new List<byte>();
            DecodePacket(data, length, frame => output.AddRange(FrameToS16(frame)));
            return output.ToArray();
        }

        private static byte[] FrameToS16(IntPtr frame)
        {
            int samples = Marshal.ReadInt32(frame, Av.FrameNbSamples);
            int format = Marshal.ReadInt32(frame, Av.FrameFormat);
            int channels = Marshal.ReadInt32(frame, Av.FrameChLayout + 4);
            // FFmpeg sample formats from 5 up are the planar forms of formats 0 to 4, so kind
            // folds each one onto its packed counterpart. A planar frame reads channel ch from
            // data[ch] at sample index i, while a packed frame reads the single plane at i *
            // channels + ch.
            bool planar = format >= 5;
            int kind = planar ? format - 5 : format;
            byte[] result = new byte[samples * channels * 2];
            for (int ch = 0; ch < channels; ch++)
            {
                IntPtr plane = Marshal.ReadIntPtr(frame, Av.FrameData + (planar ? ch * IntPtr.Size : 0));
                for (int i = 0; i < samples; i++)
                {
                    int index = planar ? i : i * channels + ch;
                    short value;
                    switch (kind)
                    {
                        case 1:
                            value = Marshal.ReadInt16(plane, index * 2);
                            break;
                        case 2:
                            value = (short)(Marshal.ReadInt32(plane, index * 4) >> 16);
                            break;
                        case 3:
                            float f = BitConverter.Int32BitsToSingle(Marshal.ReadInt32(plane, index * 4));
                            value = (short)Math.Clamp(f * 32767f, -32768f, 32767f);
                            break;
                        default:
                            value = (short)((Marshal.ReadByte(plane, index) - 128) << 8);
                            break;
                    }
                    int at = (i * channels + ch) * 2;
                    result[at] = (byte)value;
                    result[at + 1] = (byte)(value >> 8);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A video encoder or decoder on BGR24 pictures (top row first); the codec side is YUV 4:2:0.
    /// </summary>
    internal class AvVideoCoder : AvCoder
    {
        private long _pts;

        /// <summary>
        /// Creates the coder.
        /// </summary>
        public AvVideoCoder(string name, bool encoder, byte[] extradata = null) : base(name, encoder)
        {
            Av.SetExtradata(_ctx, extradata);
        }

        /// <summary>The width of the last decoded picture.</summary>
        public int Width { get; private set; }

        /// <summary>The height of the last decoded picture.</summary>
        public int Height { get; private set; }

        /// <summary>
        /// Sets the encoder's size, frame rate and bit rate.
        /// </summary>
        public void SetFormat(int width, int height, int fps, int bitRate)
        {
            fps = Math.Max(1, fps);
            Marshal.WriteInt32(_ctx, Av.CtxWidth, width);
            Marshal.WriteInt32(_ctx, Av.CtxHeight, height);
            Marshal.WriteInt32(_ctx, Av.CtxPixFmt, Av.PixYuv420p);
            Marshal.WriteInt32(_ctx, Av.CtxTimeBase, 1);
            Marshal.WriteInt32(_ctx, Av.CtxTimeBase + 4, fps);
            Marshal.WriteInt32(_ctx, Av.CtxFramerate, fps);
            Marshal.WriteInt32(_ctx, Av.CtxFramerate + 4, 1);
            Marshal.WriteInt64(_ctx, Av.CtxBitRate, bitRate);
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Encodes one BGR24 picture; the coded frame, or null while the encoder holds it back.
        /// </summary>
        public byte[] Encode(byte[] bgr, out long pts)
        {
            pts = _pts;
            if (bgr.Length < Width * Height * 3)
            {
                return null;
            }
            IntPtr frame = Av.av_frame_alloc();
            Marshal.WriteInt32(frame, Av.FrameWidth, Width);
            Marshal.WriteInt32(frame, Av.FrameHeight, Height);
            Marshal.WriteInt32(frame, Av.FrameFormat, Av.PixYuv420p);
            Av.av_frame_get_buffer(frame, 0);
            BgrToYuv(bgr, frame, Width, Height);
            Marshal.WriteInt64(frame, Av.FramePts, _pts++);
            Av.avcodec_send_frame(_ctx, frame);
            Av.av_frame_free(ref frame);
            List<byte[]> packets = ReceivePackets();
            if (packets.Count == 0)
            {
                return null;
            }
            var joined = new List<byte>();
            packets.ForEach(joined.AddRange);
            return joined.ToArray();
        }

        /// <summary>
        /// Decodes a coded piece; the BGR24 bytes of the last picture it gave, or null.
        /// </summary>
        public byte[] Decode(byte[] data, int length)
        {
            byte[] picture = null;
            DecodePacket(data, length, frame =>
            {
                Width = Marshal.ReadInt32(frame, Av.FrameWidth);
                Height = Marshal.ReadInt32(frame, Av.FrameHeight);
                picture = YuvToBgr(frame, Width, Height);
            });
            return picture;
        }

        private static void BgrToYuv(byte[] bgr, IntPtr frame, int width, int height)
        {
            IntPtr[] planes = new IntPtr[3];
            int[] strides = new int[3];
            for (int p = 0; p < 3; p++)
            {
                planes[p] = Marshal.ReadIntPtr(frame, Av.FrameData + p * IntPtr.Size);
                strides[p] = Marshal.ReadInt32(frame, Av.FrameLinesize + p * 4);
            }
            byte[] row = new byte[strides[0]];
            byte[] uRow = new byte[strides[1]];
            byte[] vRow = new byte[strides[2]];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 3;
                    int b = bgr[i], g = bgr[i + 1], r = bgr[i + 2];
                    row[x] = (byte)(((66 * r + 129 * g + 25 * b + 128) >> 8) + 16);
                    if (y % 2 == 0 && x % 2 == 0)
                    {
                        uRow[x / 2] = (byte)(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
                        vRow[x / 2] = (byte)(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
                    }
                }
                Marshal.Copy(row, 0, planes[0] + y * strides[0], strides[0]);
                if (y % 2 == 0)
                {
                    Marshal.Copy(uRow, 0, planes[1] + y / 2 * strides[1], strides[1]);
                    Marshal.Copy(vRow, 0, planes[2] + y / 2 * strides[2], strides[2]);
                }
            }
        }

        private static byte[] YuvToBgr(IntPtr frame, int width, int height)
        {
            byte[][] planes = new byte[3][];
            int[] strides = new int[3];
            for (int p = 0; p < 3; p++)
            {
                strides[p] = Marshal.ReadInt32(frame, Av.FrameLinesize + p * 4);
                planes[p] = new byte[strides[p] * (p == 0 ? height : (height + 1) / 2)];
                Marshal.Copy(Marshal.ReadIntPtr(frame, Av.FrameData + p * IntPtr.Size), planes[p], 0, planes[p].Length);
            }
            byte[] bgr = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int c = planes[0][y * strides[0] + x] - 16;
                    int d = planes[1][y / 2 * strides[1] + x / 2] - 128;
                    int e = planes[2][y / 2 * strides[2] + x / 2] - 128;
                    int i = (y * width + x) * 3;
                    bgr[i] = Clip((298 * c + 516 * d + 128) >> 8);
                    bgr[i + 1] = Clip((298 * c - 100 * d - 208 * e + 128) >> 8);
                    bgr[i + 2] = Clip((298 * c + 409 * e + 128) >> 8);
                }
            }
            return bgr;
        }

        private static byte Clip(int value)
        {
            return (byte)Math.Clamp(value, 0, 255);
        }
    }

    /// <summary>
    /// A WebM (Matroska) muxer writing VP8 video and Opus audio packets to a file or a callback.
    /// Time stamps are in milliseconds.
    /// </summary>
    internal class AvMuxer : IDisposable
    {
        private IntPtr _ctx;
        private IntPtr _videoStream;
        private IntPtr _audioStream;
        private bool _customIo;
        private bool _headerWritten;
        private FFMPEGWriteDelegate _write;

        /// <summary>Creates the muxer of a container format; false when FFmpeg has none of that name.</summary>
        public bool InitFormat(string format)
        {
            return Av.avformat_alloc_output_context2(out _ctx, IntPtr.Zero, format, null) >= 0 && _ctx != IntPtr.Zero;
        }

        /// <summary>Adds the VP8 video stream.</summary>
        public bool AddVideo(int width, int height, int bitRate)
        {
            _videoStream = AddStream(0, 139, bitRate);
            IntPtr par = Marshal.ReadIntPtr(_videoStream, Av.StreamCodecpar);
            Marshal.WriteInt32(par, Av.ParWidth, width);
            Marshal.WriteInt32(par, Av.ParHeight, height);
            return true;
        }

        /// <summary>Adds the Opus audio stream (with its OpusHead setup bytes).</summary>
        public bool AddAudio(int sampleRate, int channels, int bitRate)
        {
            _audioStream = AddStream(1, 86076, bitRate);
            IntPtr par = Marshal.ReadIntPtr(_audioStream, Av.StreamCodecpar);
            // The stream's sample rate is always written as 48000, whatever sampleRate is passed;
            // the given rate only goes into the input-rate field of the OpusHead bytes built
            // below.
            Marshal.WriteInt32(par, Av.ParSampleRate, 48000);
            Av.av_channel_layout_default(par + Av.ParChLayout, channels);
            byte[] head = new byte[19];
            System.Text.Encoding.ASCII.GetBytes("OpusHead").CopyTo(head, 0);
            head[8] = 1;
            head[9] = (byte)channels;
            // OpusHead layout as filled here: the magic at 0..7, version 1 at byte 8, the channel
            // count at byte 9, a fixed pre-skip of 312 samples at bytes 10..11, the input sample
            // rate at 12..15, and zero output gain and mapping family at 16..18. BitConverter
            // writes these fields in the host's byte order, which gives the little-endian fields
            // this header needs on little-endian machines.
            BitConverter.GetBytes((ushort)312).CopyTo(head, 10);
            BitConverter.GetBytes(sampleRate).CopyTo(head, 12);
            Marshal.WriteIntPtr(par, Av.ParExtradata, Av.CopyPadded(head));
            Marshal.WriteInt32(par, Av.ParExtradataSize, head.Length);
            return true;
        }

        private IntPtr AddStream(int mediaType, int codecId, int bitRate)
        {
            IntPtr stream = Av.avformat_new_stream(_ctx, IntPtr.Zero);
            IntPtr par = Marshal.ReadIntPtr(stream, Av.StreamCodecpar);
            Marshal.WriteInt32(par, Av.ParType, mediaType);
            Marshal.WriteInt32(par, Av.ParId, codecId);
            Marshal.WriteInt64(par, Av.ParBitRate, bitRate);
            Marshal.WriteInt32(stream, Av.StreamTimeBase, 1);
            Marshal.WriteInt32(stream, Av.StreamTimeBase + 4, 1000);
            return stream;
        }

        /// <summary>Opens the file and writes the header.</summary>
        public bool OpenFile(string path)
        {
            return Av.avio_open(_ctx + Av.FmtPb, path, 2) >= 0 && WriteHeader();
        }

        /// <summary>Writes through the callback (no file) and writes the header.</summary>
        public bool OpenCallback(FFMPEGWriteDelegate write)
        {
            _write = write;
            _customIo = true;
            IntPtr buffer = Av.av_mallocz((UIntPtr)32768);
            IntPtr pb = Av.avio_alloc_context(buffer, 32768, 1, IntPtr.Zero, IntPtr.Zero, write, IntPtr.Zero);
            Marshal.WriteIntPtr(_ctx, Av.FmtPb, pb);
            Marshal.WriteInt32(_ctx, Av.FmtFlags, Marshal.ReadInt32(_ctx, Av.FmtFlags) | 0x80);
            return WriteHeader();
        }

        private bool WriteHeader()
        {
            _headerWritten = Av.avformat_write_header(_ctx, IntPtr.Zero) >= 0;
            return _headerWritten;
        }

        /// <summary>Writes a VP8 frame at a time in milliseconds.</summary>
        public bool WriteVideo(byte[] data, int length, long milliseconds)
        {
            // In VP8, a clear lowest bit in the first byte of the frame tag marks a key frame. The
            // packet flag is set from that bit.
            bool key = length > 0 && (data[0] & 1) == 0;
            return Write(_videoStream, data, length, milliseconds, key);
        }

        /// <summary>Writes an Opus packet at a time in milliseconds.</summary>
        public bool WriteAudio(byte[] data, int length, long milliseconds)
        {
            return Write(_audioStream, data, length, milliseconds, true);
        }

        private bool Write(IntPtr stream, byte[] data, int length, long milliseconds, bool key)
        {
            if (!_headerWritten || stream == IntPtr.Zero)
            {
                return false;
            }
            int num = Marshal.ReadInt32(stream, Av.StreamTimeBase);
            int den = Marshal.ReadInt32(stream, Av.StreamTimeBase + 4);
            // Converts milliseconds into the stream's time base. With the 1/1000 base that
            // AddStream sets, 1500 ms gives 1500 * 1000 / (1000 * 1) = 1500. The muxer may change
            // the time base in avformat_write_header, which is why the base is read back here and
            // not assumed.
            long ts = milliseconds * den / (1000L * num);
            IntPtr packet = Av.NewPacket(data, length);
            Marshal.WriteInt64(packet, Av.PacketPts, ts);
            Marshal.WriteInt64(packet, Av.PacketDts, ts);
            Marshal.WriteInt32(packet, Av.PacketStreamIndex, Marshal.ReadInt32(stream, 0));
            Marshal.WriteInt32(packet, Av.PacketFlags, key ? 1 : 0);
            int result = Av.av_interleaved_write_frame(_ctx, packet);
            Av.av_packet_free(ref packet);
            return result >= 0;
        }

        /// <summary>Writes the trailer, closes the output and frees the muxer.</summary>
        public void Dispose()
        {
            if (_ctx == IntPtr.Zero)
            {
                return;
            }
            if (_headerWritten)
            {
                Av.av_write_trailer(_ctx);
            }
            IntPtr pb = Marshal.ReadIntPtr(_ctx, Av.FmtPb);
            if (pb != IntPtr.Zero)
            {
                if (_customIo)
                {
                    Av.avio_flush(pb);
                    // FFmpeg may swap out the buffer of a custom AVIOContext for one of its own,
                    // so the buffer is freed through the context's current buffer pointer at
                    // offset 8, not through the one allocated in OpenCallback.
                    Av.av_free(Marshal.ReadIntPtr(pb, 8));
                    Av.avio_context_free(_ctx + Av.FmtPb);
                }
                else
                {
                    Av.avio_closep(_ctx + Av.FmtPb);
                }
            }
            Av.avformat_free_context(_ctx);
            _ctx = IntPtr.Zero;
            // Native code holds a function pointer made from the write delegate, so the delegate
            // is kept reachable up to this point, after the trailer and the flush have made their
            // last calls into it.
            GC.KeepAlive(_write);
        }
    }
}
