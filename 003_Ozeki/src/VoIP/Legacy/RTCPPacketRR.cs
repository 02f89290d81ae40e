/*
 * Encodes and decodes a receiver report of type 201 with one report block. The block holds the
 * header, the sender SSRC, the reported source's SSRC, the loss word, the highest sequence number,
 * jitter, the last SR time and the delay since it, each as a big-endian word. Parse reads the same
 * eight rows back through Row.
 */
using System;

namespace Ozeki.VoIP.Legacy
{
	internal class RTCPPacketRR : RTCPPacket
	{
		public RTCPPacketRR(uint selfSSRCS)
		{
			V = 2;
			PT = 201;
			SSRCS = selfSSRCS;
		}

		public override byte[] GetDataByte()
		{
			int idx = 0;
			// RC of 0 or 1 gives 8 words (32 bytes) with a header length field of 7. A larger RC
			// adds words, but only one report block is written and the extra words stay zero.
			LENGTH = 7 + (((5 * RC) == 0) ? 1u : RC);
			int ssize = (int)(LENGTH) * 4;
			byte[] rtcpPacket = new byte[ssize];
			UInt32 row = 0;
			row |= V;
			row <<= 1;
			row |= P;
			row <<= 5;
			row |= RC;
			row <<= 8;
			row |= PT;
			row <<= 16;
			row |= LENGTH - 1;
			var bytes = ConvertBytes(row);
			Array.Copy(bytes, 0, rtcpPacket, idx, bytes.Length);
			idx += bytes.Length;
			var bytes1 = ConvertBytes(SSRCS);
			Array.Copy(bytes1, 0, rtcpPacket, idx, bytes1.Length);
			idx += bytes1.Length;
			var bytes2 = ConvertBytes(SSRC_1);
			Array.Copy(bytes2, 0, rtcpPacket, idx, bytes2.Length);
			idx += bytes2.Length;
			// Fraction lost goes in the top byte and the cumulative lost count in the low 24 bits.
			// TPL_1 is ORed in unmasked, so it must fit in 24 bits.
			UInt32 row_3 = 0;
			row_3 |= FL_1;
			row_3 <<= 24;
			row_3 |= TPL_1;
			var bytes3 = ConvertBytes(row_3);
			Array.Copy(bytes3, 0, rtcpPacket, idx, bytes3.Length);
			idx += bytes3.Length;
			var bytes4 = ConvertBytes(EHSNR_1);
			Array.Copy(bytes4, 0, rtcpPacket, idx, bytes4.Length);
			idx += bytes4.Length;
			var bytes5 = ConvertBytes(Jitter_1);
			Array.Copy(bytes5, 0, rtcpPacket, idx, bytes5.Length);
			idx += bytes5.Length;
			var bytes6 = ConvertBytes(LSR_1);
			Array.Copy(bytes6, 0, rtcpPacket, idx, bytes6.Length);
			idx += bytes6.Length;
			var bytes7 = ConvertBytes(DLSR_1);
			Array.Copy(bytes7, 0, rtcpPacket, idx, bytes7.Length);
			return rtcpPacket;
		}

		public static RTCPPacketRR Parse(byte[] data)
		{
			// A packet shorter than 32 bytes still parses, because Row returns 0 for rows past the
			// end.
			var pkt = new RTCPPacketRR(0);
			UInt32 header = Row(data, 0);
			pkt.V = (header & 0xC0000000) >> 30;
			pkt.P = (header & 0x10000000) >> 28;
			pkt.RC = (header & 0x1F000000) >> 24;
			pkt.PT = (header & 0x00FF0000) >> 16; //header of rtcp packet is 1 rtp row
			pkt.LENGTH = (header & 0x0000FFFF);
			pkt.SSRCS = Row(data, 1);
			pkt.SSRC_1 = Row(data, 2);
			UInt32 row_3 = Row(data, 3);
			pkt.FL_1 = (row_3 & 0xFF000000) >> 24;
			pkt.TPL_1 = row_3 & 0x000FFFFF;
			pkt.EHSNR_1 = Row(data, 4);
			pkt.Jitter_1 = Row(data, 5);
			pkt.LSR_1 = Row(data, 6);
			pkt.DLSR_1 = Row(data, 7);
			return pkt;
		}

	}
}
