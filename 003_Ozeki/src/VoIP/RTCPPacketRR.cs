/*
 * Builds, serializes and parses an RTCP receiver report, type 201: a header, the reporter's SSRC,
 * then reception report blocks. The header's count and length are derived from the blocks when the
 * packet is built; Parse takes them from data instead.
 */
using Ozeki;
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    public class RTCPPacketRR : RTCPPacket
    {
        public uint Ssrc;
        public RTCPReceptionReport[] ReportBlocks;
        public RTCPPacketRR(uint ssrc, RTCPReceptionReport[] reportBlocks)
        {
            Ssrc = ssrc;
            ReportBlocks = reportBlocks;
            // Length counts 2 words (header and SSRC) plus 6 per block, minus one: one block gives
            // 7, which means 32 bytes.
            Header = new RTCPPacketHeader { ReceptionReportCount = ReportBlocks.Length, PacketType = 201, Length = (ushort)(2 + (ReportBlocks.Length * 6) - 1) };
        }

        public override uint GetSsrc()
        {
            return this.Ssrc;
        }

        public override byte[] GetBytes()
        {
            // The buffer size assumes each block serializes to exactly 6 words.
            var packetLength = (this.Header.Length + 1) * 4;
            byte[] array = new byte[packetLength];
            int index = 0;

            byte[] headerBytes = Header.GetData();
            Buffer.BlockCopy(headerBytes, 0, array, index, headerBytes.Length);
            index += headerBytes.Length;

            byte[] ssrcBytes = PacketOperations.BigEndianDWord(Ssrc);
            Buffer.BlockCopy(ssrcBytes, 0, array, index, ssrcBytes.Length);
            index += ssrcBytes.Length;

            foreach (RTCPReceptionReport report in ReportBlocks)
            {
                byte[] reportBytes = report.GetBytes();
                Buffer.BlockCopy(reportBytes, 0, array, index, reportBytes.Length);
                index += reportBytes.Length;
            }
            return array;
        }

        public static RTCPPacketRR Parse(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Header and Ssrc are replaced from data after construction, so the constructed length
            // is not used.
            var packet = new RTCPPacketRR(0, Array.Empty<RTCPReceptionReport>()) { Header = RTCPPacketHeader.Parse(data) };
            packet.Ssrc = ReadUInt32BigEndian(data, 1);

            var blocks = new RTCPReceptionReport[packet.Header.ReceptionReportCount];
            int offset = 2; // skip header (1 word) + SSRC (1 word)

            for (int i = 0; i < packet.Header.ReceptionReportCount; i++)
            {
                // Offsets are word offsets, so the first block starts at byte 8.
                blocks[i] = RTCPReceptionReport.Parse(data, offset);
                offset += 6; // each reception report takes 6 words
            }

            packet.ReportBlocks = blocks;
            return packet;
        }
    }
}
