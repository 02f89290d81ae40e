/*
 * Builds and parses an RTCP BYE packet, type 203, holding a list of SSRCs. The constructor makes a
 * one-SSRC packet; Parse reads as many SSRC words after the header as the header's count field
 * says.
 */
using System;

namespace Ozeki.VoIP
{
    public class RTCPPacketBYE : RTCPPacket
    {
        public uint[] Ssrcs;

        public RTCPPacketBYE(uint ssrc)
        {
            Ssrcs = new[] { ssrc };
            Header = new RTCPPacketHeader();
            // In a BYE packet this 5-bit count field holds the number of SSRCs.
            Header.ReceptionReportCount = 1;
            Header.PacketType = 203;
            // Length is the packet size in words minus one: with one SSRC, 1 + 1 - 1 = 1, which
            // means 8 bytes.
            Header.Length = (ushort)(1 + Ssrcs.Length - 1);
        }

        public override uint GetSsrc()
        {
            return Ssrcs[0];
        }

        public override byte[] GetBytes()
        {
            byte[] array = new byte[(this.Header.Length + 1) * 4];
            int nextfreebyte = 0;
            byte[] headerData = Header.GetData();
            Buffer.BlockCopy(headerData, 0, array, nextfreebyte, headerData.Length);
            nextfreebyte += headerData.Length;
            foreach (uint ssrc in Ssrcs)
            {
                byte[] ssrcData = PacketOperations.BigEndianDWord(ssrc);
                Buffer.BlockCopy(ssrcData, 0, array, nextfreebyte, ssrcData.Length);
                nextfreebyte += ssrcData.Length;
            }
            return array;
        }

        public static RTCPPacketBYE Parse(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // The SSRC constructor runs first, then Header and Ssrcs are overwritten from data; a
            // count of zero gives an empty Ssrcs array.
            RTCPPacketBYE packet = new RTCPPacketBYE(0) { Header = RTCPPacketHeader.Parse(data) };

            uint[] ssrcs = new uint[packet.Header.ReceptionReportCount];
            int offset = 1; // skip the header word

            for (int i = 0; i < packet.Header.ReceptionReportCount; i++)
            {
                ssrcs[i] = ReadUInt32BigEndian(data, offset++);
            }

            packet.Ssrcs = ssrcs;
            return packet;
        }
    }
}
