/*
 * Decode-only AAC codec that wraps an MPEG4AACDecoder. The constructor builds the decoder and
 * initializes it, Decode forwards each buffer to it, Conf reads its configuration back, and
 * Dispose releases it. Encode always returns null, so this codec can only receive.
 */
using System;

namespace Ozeki.Media
{
    internal class MPEG4AACCodec : ICodecWithConf, ICodec, IDisposable
    {
        public MPEG4AACDecoder Decoder { get; private set; }

        public MPEG4AACCodec(int sample_rate, int channels, string mpeg4_aac_conf = "")
        {
            Decoder = new MPEG4AACDecoder(sample_rate,channels, mpeg4_aac_conf);
            // Init runs right after construction with the same rate and channels, so the decoder
            // is set up before any Decode call can reach it.
            Decoder.Init(sample_rate, channels);

            SampleRate = sample_rate;
            Channels = channels;
            // No bitrate is computed for AAC, so the value stays 0.
            Bitrate = 0;
        }

        public byte[] Encode(byte[] data)
        {
            return null;
        }

        public byte[] Decode(byte[] data)
        {
            // The result is whatever the decoder returns for this buffer.
            return Decoder.Decode(data);
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public int SampleRate { get; private set; }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.Dynamic; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public string EncodingName
        {
            get { return "MPEG4-AAC"; }
        }

        public int Channels { get; private set; }

        public int PacketizationTime
        {
            get { return 0; }
        }

        public int Bitrate { get; private set; }

        public string GetFmtp()
        {
            return string.Empty;
        }

        public string Conf
        {
            // Reads the configuration held by the decoder, not the string passed to the
            // constructor.
            get { return Decoder.Conf; }
        }

        public void Dispose()
        {
            // Only the decoder is released. The property keeps its reference after disposal.
            if (Decoder != null)
                Decoder.Dispose();
        }
    }
}
