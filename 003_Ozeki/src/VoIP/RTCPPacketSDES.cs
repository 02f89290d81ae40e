/*
 * Builds, serializes and parses an RTCP SDES packet, type 202, made of chunks. The constructor
 * makes one chunk with one CNAME item for the given SSRC and sizes the header from the chunk
 * lengths. Parse reads as many chunks as the header count says, each chunk advancing a shared word
 * offset.
 */
using Ozeki;
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    internal class RTCPPacketSDES : RTCPPacket
    {
        public RTCPSdesChunk[] Chunks;

        public RTCPPacketSDES(uint ssrc, string cname)
        {
            RTCPSdesItem item = new RTCPSdesItem((byte)SdesType.CName, cname);
            RTCPSdesItem[] items = new[] { item };

            RTCPSdesChunk chunk = new RTCPSdesChunk(ssrc, items);
            RTCPSdesChunk[] chunks = new[] { chunk };

            Chunks = chunks;

            // This has to run after Chunks is assigned, because the padded length is summed from
            // the chunks.
            int paddedLength = GetPaddedLength();

            Header = new RTCPPacketHeader
            {
                ReceptionReportCount = chunks.Length,
                PacketType = 202,
                Length = (ushort)((paddedLength / 4) - 1)
            };

        }

        public override uint GetSsrc()
        {
            return Chunks[0].Ssrc;
        }

        public override byte[] GetBytes()
        {
            byte[] array = new byte[GetPaddedLength()];
            int nextfreebyte = 0;
            byte[] headerData = Header.GetData();
            Buffer.BlockCopy(headerData, 0, array, nextfreebyte, headerData.Length);
            nextfreebyte += headerData.Length;
            foreach (var chunk in Chunks)
            {
                var chunkData = chunk.GetBytes();
                Buffer.BlockCopy(chunkData, 0, array, nextfreebyte, chunkData.Length);
                nextfreebyte += chunkData.Length;
            }
            return array;
        }

        public static RTCPPacketSDES Parse(byte[] data)
        {
            // Built with SSRC 0 and an empty CNAME, then Header and Chunks are replaced from data.
            var packet = new RTCPPacketSDES(0, "");
            packet.Header = RTCPPacketHeader.Parse(data);

            List<RTCPSdesChunk> chunks = new List<RTCPSdesChunk>();
            // Word offset; each RTCPSdesChunk.Parse call moves it past the chunk it read.
            int offset = 1; // after header (4 bytes)

            for (int i = 0; i < packet.Header.ReceptionReportCount; i++)
            {
                var chunk = RTCPSdesChunk.Parse(data, ref offset);
                chunks.Add(chunk);
            }

            packet.Chunks = chunks.ToArray();
            return packet;
        }

        private int GetPaddedLength()
        {
            // Rounds up to a multiple of 4: 17 becomes 20, and 20 stays 20.
            return (GetRawLength() + 3) & ~3;
        }

        private int GetRawLength()
        {
            int chunkLength = Chunks.Sum(c => c.GetLength());
            return 4 + chunkLength; // 4 for RTCP header (V, P, SC, PT, length)
        }
    }
}
