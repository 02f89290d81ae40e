// Stands in for the maker's native codec library (NativeLib / LinuxNativeLib.so, unpacked by
// ResourceManager), which can't be had: only the functions the 005 media files call. The work is
// handed on to Debian's libraries: G.722, G.723.1, G.726 and GSM (libgsm), the AAC and MPEG-4
// decoders through FFmpeg 5.1 (libavcodec59, see FFmpeg.cs), voice detection through libspeexdsp1's
// preprocessor. No served library codes iLBC or G.728: those two are plain stand-ins (PlainCoder.cs)
// that keep the frame sizes but not the bitstreams. Handles are GC handles of the managed coders.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// The stand-in of the maker's native codec functions.
    /// </summary>
    internal static class NativeAPI
    {
        /// <summary>A speech codec: an encoder and a decoder with their own input gathering.</summary>
        private class SpeechCodec : IDisposable
        {
            public Func<byte[], byte[]> Encode;
            public Func<byte[], byte[]> Decode;
            public IDisposable[] Parts = new IDisposable[0];
            public IntPtr Output;

            public IntPtr Copy(byte[] data)
            {
                Marshal.FreeHGlobal(Output);
                Output = Marshal.AllocHGlobal(Math.Max(1, data.Length));
                Marshal.Copy(data, 0, Output, data.Length);
                return Output;
            }

            public void Dispose()
            {
                foreach (IDisposable part in Parts)
                {
                    part.Dispose();
                }
                Marshal.FreeHGlobal(Output);
                Output = IntPtr.Zero;
            }
        }

        /// <summary>A handle of a managed coder (freed by Free).</summary>
        internal static IntPtr Handle(object target)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(target));
        }

        /// <summary>The coder of a handle (null for zero).</summary>
        internal static T Target<T>(IntPtr handle) where T : class
        {
            return handle == IntPtr.Zero ? null : GCHandle.FromIntPtr(handle).Target as T;
        }

        /// <summary>Disposes the coder of a handle and frees the handle.</summary>
        internal static void Free(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            GCHandle gc = GCHandle.FromIntPtr(handle);
            (gc.Target as IDisposable)?.Dispose();
            gc.Free();
        }

        private static int Create(out IntPtr handle, Func<SpeechCodec> create)
        {
            try
            {
                handle = Handle(create());
                return 0;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                handle = IntPtr.Zero;
                return 1;
            }
        }

        private static SpeechCodec FFmpegCodec(string encoder, string decoder, int sampleRate, int bitRate, int bitsPerCodedSample, Func<List<byte>, int> frameLength = null, int frameSamples = 0)
        {
            var enc = new AvAudioCoder(encoder, true, sampleRate, 1, bitRate, bitsPerCodedSample, null, frameSamples);
            var dec = new AvAudioCoder(decoder, false, sampleRate, 1, bitRate, bitsPerCodedSample);
            if (!enc.Open() || !dec.Open())
            {
                enc.Dispose();
                dec.Dispose();
                throw new InvalidOperationException("FFmpeg refused the " + encoder + " settings.");
            }
            var pending = new List<byte>();
            return new SpeechCodec
            {
                Parts = new IDisposable[] { enc, dec },
                Encode = pcm => enc.Encode(pcm, pcm.Length),
                Decode = data =>
                {
                    if (frameLength == null)
                    {
                        return dec.Decode(data, data.Length);
                    }
                    // The caller cuts the payload into pieces of its own size: whole frames are
                    // gathered before the decoder gets them.
                    pending.AddRange(data);
                    var pcm = new List<byte>();
                    int length;
                    while (pending.Count > 0 && pending.Count >= (length = frameLength(pending)))
                    {
                        pcm.AddRange(dec.Decode(pending.GetRange(0, length).ToArray(), length));
                        pending.RemoveRange(0, length);
                    }
                    return pcm.ToArray();
                },
            };
        }

        /// <summary>Creates a G.722 codec (16 kHz; FFmpeg codes the 64 kbit/s mode).</summary>
        public static StatusCode CreateG722(out IntPtr handle, int bitrate)
        {
            return Create(out handle, () => FFmpegCodec("g722", "g722", 16000, 64000, 8)) == 0 ? StatusCode.OK : StatusCode.CODEC_INITIALIZE_FAILED;
        }

        /// <summary>Creates a G.723.1 codec (6.3 kbit/s).</summary>
        public static int CreateG723(out IntPtr handle, int bitrate)
        {
            int[] sizes = { 24, 20, 4, 1 };
            return Create(out handle, () => FFmpegCodec("g723_1", "g723_1", 8000, 6300, 0, pending => sizes[pending[0] & 3]));
        }

        /// <summary>Creates a G.726 codec of 16, 24, 32 or 40 kbit/s, coding 10 ms at a time.</summary>
        public static int CreateG726(out IntPtr handle, int bitrate)
        {
            return Create(out handle, () => FFmpegCodec("g726", "g726", 8000, bitrate, bitrate / 8000, null, 80));
        }

        /// <summary>Creates the G.728 plain stand-in (160 PCM bytes to 20 bytes).</summary>
        public static int CreateG728(out IntPtr handle)
        {
            return Create(out handle, () => PlainCodec(80, 20));
        }

        /// <summary>Creates a GSM 06.10 codec (libgsm through FFmpeg).</summary>
        public static int CreateGSM(out IntPtr handle)
        {
            return Create(out handle, () => FFmpegCodec("libgsm", "libgsm", 8000, 13200, 0));
        }

        /// <summary>Creates the iLBC plain stand-in of the 20 or 30 ms mode (38 or 50 byte frames).</summary>
        public static int CreateiLBCCodec(out IntPtr handle, int mode)
        {
            return Create(out handle, () => mode == 20 ? PlainCodec(160, 38) : PlainCodec(240, 50));
        }

        private static SpeechCodec PlainCodec(int samples, int bytes)
        {
            var coder = new PlainCoder(samples, bytes);
            return new SpeechCodec { Encode = coder.Encode, Decode = coder.Decode };
        }

        /// <summary>Frees a speech codec.</summary>
        public static void ReleaseSpeechCodec(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Frees an iLBC codec.</summary>
        public static void ReleaseiLBCCodec(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Encodes PCM; the output stays valid until the next call on the codec.</summary>
        public static StatusCode SpeechCodecEncode(IntPtr handle, byte[] data, int length, out IntPtr outData, out int outLength)
        {
            return Run(handle, Target<SpeechCodec>(handle)?.Encode, data, length, out outData, out outLength);
        }

        /// <summary>Decodes a payload; the output stays valid until the next call on the codec.</summary>
        public static StatusCode SpeechCodecDecode(IntPtr handle, byte[] data, int length, out IntPtr outData, out int outLength)
        {
            return Run(handle, Target<SpeechCodec>(handle)?.Decode, data, length, out outData, out outLength);
        }

        private static StatusCode Run(IntPtr handle, Func<byte[], byte[]> work, byte[] data, int length, out IntPtr outData, out int outLength)
        {
            outData = IntPtr.Zero;
            outLength = 0;
            if (work == null)
            {
                return StatusCode.FAILED;
            }
            byte[] input = data;
            if (length != data.Length)
            {
                input = new byte[length];
                Array.Copy(data, input, length);
            }
            byte[] result = work(input);
            if (result == null || result.Length == 0)
            {
                return StatusCode.FAILED;
            }
            outData = Target<SpeechCodec>(handle).Copy(result);
            outLength = result.Length;
            return StatusCode.OK;
        }

        /// <summary>Encodes one iLBC frame of samples; the byte count.</summary>
        public static int ILBCEncode(IntPtr handle, short[] frame, out nint outData)
        {
            StatusCode status = SpeechCodecEncode(handle, Converters.ToByteArray(frame), frame.Length * 2, out IntPtr data, out int length);
            outData = data;
            return status == StatusCode.OK ? length : 0;
        }

        /// <summary>Decodes one iLBC frame; the sample count.</summary>
        public static int ILBCDecode(IntPtr handle, byte[] data, int length, out nint outData)
        {
            StatusCode status = SpeechCodecDecode(handle, data, length, out IntPtr pcm, out int bytes);
            outData = pcm;
            return status == StatusCode.OK ? bytes / 2 : 0;
        }

        /// <summary>An AAC decoder (FFmpeg), set up by AACAudioDecoderInit.</summary>
        private class AacDecoder : IDisposable
        {
            public AvAudioCoder Coder;
            public readonly SpeechCodec Buffer = new SpeechCodec();

            public void Dispose()
            {
                Coder?.Dispose();
                Buffer.Dispose();
            }
        }

        /// <summary>Creates an AAC decoder.</summary>
        public static IntPtr CreateAACAudioDecoder()
        {
            return Handle(new AacDecoder());
        }

        /// <summary>Frees an AAC decoder.</summary>
        public static void ReleaseAACAudioDecoder(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Opens the AAC decoder with the two AudioSpecificConfig bytes.</summary>
        public static StatusCode AACAudioDecoderInit(IntPtr handle, int channels, int bitsPerSample, int sampleRate, byte[] conf)
        {
            AacDecoder decoder = Target<AacDecoder>(handle);
            decoder.Coder?.Dispose();
            decoder.Coder = new AvAudioCoder("aac", false, sampleRate, channels, 0, 0, conf);
            return decoder.Coder.Open() ? StatusCode.OK : StatusCode.CODEC_INITIALIZE_FAILED;
        }

        /// <summary>Decodes one AAC access unit to interleaved 16-bit PCM.</summary>
        public static StatusCode AACAudioDecode(IntPtr handle, byte[] data, int length, out nint outData, out int outLength)
        {
            AacDecoder decoder = Target<AacDecoder>(handle);
            byte[] pcm = decoder.Coder == null ? new byte[0] : decoder.Coder.Decode(data, length);
            outData = decoder.Buffer.Copy(pcm);
            outLength = pcm.Length;
            return pcm.Length > 0 ? StatusCode.OK : StatusCode.FAILED;
        }

        /// <summary>Creates an MPEG-4 part 2 decoder (FFmpeg).</summary>
        public static IntPtr CreateMPEG4Decoder()
        {
            return Handle(new AvVideoCoder("mpeg4", false));
        }

        /// <summary>Frees an MPEG-4 decoder.</summary>
        public static void ReleaseMPEG4Decoder(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>
        /// Opens the MPEG-4 decoder. The stream's first bytes carry its headers: decoded once (then
        /// flushed), they give the decoder's context the picture size the stream info reports.
        /// </summary>
        public static StatusCode MPEG4DecoderInit(IntPtr handle, byte[] data, out VideoStreamInfo info, VideoCodecInfo codecInfo)
        {
            info = new VideoStreamInfo();
            AvVideoCoder coder = Target<AvVideoCoder>(handle);
            if (!coder.Open())
            {
                return StatusCode.CODEC_INITIALIZE_FAILED;
            }
            coder.Decode(data, data.Length);
            info.Width = Marshal.ReadInt32(coder.Context, Av.CtxWidth);
            info.Height = Marshal.ReadInt32(coder.Context, Av.CtxHeight);
            Av.avcodec_flush_buffers(coder.Context);
            return StatusCode.OK;
        }

        /// <summary>The highest frame rate taken from a stream's headers as one.</summary>
        private const double MaxFrameRate = 240;

        /// <summary>Decodes MPEG-4 to a BGR24 picture.</summary>
        public static StatusCode MPEG4Decode(IntPtr handle, byte[] data, int length, out VideoPacket output)
        {
            AvVideoCoder coder = Target<AvVideoCoder>(handle);
            byte[] picture = coder.Decode(data, length);
            output = default;
            if (picture == null)
            {
                return StatusCode.FAILED;
            }
            output.DataPtr = coder.Output(picture);
            output.DataSize = picture.Length;
            output.Width = coder.Width;
            output.Height = coder.Height;
            // The frame rate the stream's headers gave the decoder's context; 25 where they give none.
            // A stream with no fixed VOP rate leaves its time resolution there (30000 for 29.97 fps),
            // which is no frame rate.
            int num = Marshal.ReadInt32(coder.Context, Av.CtxFramerate), den = Marshal.ReadInt32(coder.Context, Av.CtxFramerate + 4);
            double rate = num > 0 && den > 0 ? (double)num / den : 0;
            output.FrameRate = rate > 0 && rate <= MaxFrameRate ? rate : 25;
            return StatusCode.OK;
        }

        /// <summary>
        /// Creates a voice detector of 80-sample (10 ms) 8 kHz frames: Speex DSP's preprocessor with
        /// voice detection on.
        /// </summary>
        public static int CreateVADDetector(out IntPtr handle)
        {
            try
            {
                handle = Handle(new SpeexPreprocessor(80, new WaveFormat(8000, 16, 1)) { VAD = true });
                return 0;
            }
            catch (DllNotFoundException)
            {
                handle = IntPtr.Zero;
                return 1;
            }
        }

        /// <summary>Frees a voice detector.</summary>
        public static void ReleaseVADDetector(IntPtr handle)
        {
            Free(handle);
        }

        /// <summary>Whether a 160-byte frame holds voice.</summary>
        public static int DetectVoice(IntPtr handle, byte[] pcm, out VADStatus status)
        {
            status = VADStatus.VoiceEnded;
            SpeexPreprocessor vad = Target<SpeexPreprocessor>(handle);
            if (vad == null || pcm.Length != 160)
            {
                return 1;
            }
            status = vad.Run(Converters.ToShortArray(pcm)) ? VADStatus.VoiceStarted : VADStatus.VoiceEnded;
            return 0;
        }
    }
}
