/*
 * Encodes and decodes a sender report of type 200. It holds the header, the sender SSRC, a 64-bit
 * NTP timestamp, the RTP timestamp, the packet and octet counts, and one report block laid out as
 * in the receiver report. GetLSRTimeStamp gives the middle 32 bits of the NTP value, and that
 * value is used to work out the delay since the last report.
 */
using System;

namespace Ozeki.VoIP.Legacy
{
	internal class RTCPPacketSR : RTCPPacket
	{
		private uint NTP1;
		private uint NTP2;
		public uint RTP;
		public uint SOC;
		public uint SPC;
		private readonly DateTime startOfCentury = new DateTime(1900, 1, 1, 0, 0, 0);
		/// <summary>
		/// Captured once at construction, so every encoding of this object carries the same
		/// timestamp.
		/// </summary>
		private DateTime now = DateTime.Now;

		public RTCPPacketSR(uint selfSSRCS)
		{
			V = 2;
			PT = (uint)200;
			SSRCS = selfSSRCS;
		}

		public uint GetLSRTimeStamp
		{
			get { return NTP1 << 16 | NTP2 >> 16; }
		}

		public override byte[] GetDataByte()
		{
			// RC 1 gives 13 words (52 bytes), matching the 13 words written below and the 13 rows
			// Parse reads. RC must be at least 1, because all 13 words are written whatever RC is.
			LENGTH = 7 + 6 * RC;
			// Whole seconds since 1900 form the high word. The millisecond remainder is scaled to
			// a 32-bit fraction, so 500 ms becomes 500 * 2^32 / 1000 = 0x80000000. Both words are
			// ORed in, so they rely on starting at zero.
			NTP1 |= ((uint)Math.Floor((now - startOfCentury).TotalSeconds));
			ulong ms = ((ulong)(now - startOfCentury).TotalMilliseconds) % 1000 * 0x100000000UL / 1000;
			NTP2 |= (uint)ms;
			// The delay is the current middle-32-bit NTP time minus LSR_1, in units of 1/65536
			// second. When LSR_1 is 0 the delay equals the full current value.
			DLSR_1 = GetLSRTimeStamp - LSR_1;
			int headerIndex = 0;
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
			Array.Copy(bytes, 0, rtcpPacket, headerIndex, bytes.Length);
			headerIndex += bytes.Length;
			var bytes1 = ConvertBytes(SSRCS);
			Array.Copy(bytes1, 0, rtcpPacket, headerIndex, bytes1.Length);
			headerIndex += bytes1.Length;
			var bytes2 = ConvertBytes(NTP1);
			Array.Copy(bytes2, 0, rtcpPacket, headerIndex, bytes2.Length);
			headerIndex += bytes2.Length;
			var bytes3 = ConvertBytes(NTP2);
			Array.Copy(bytes3, 0, rtcpPacket, headerIndex, bytes3.Length);
			headerIndex += bytes3.Length;
			var bytes4 = ConvertBytes(RTP);
			Array.Copy(bytes4, 0, rtcpPacket, headerIndex, bytes4.Length);
			headerIndex += bytes4.Length;
			// Packet count (SPC) comes before octet count (SOC), here and in Parse alike.
			var bytes5 = ConvertBytes(SPC);
			Array.Copy(bytes5, 0, rtcpPacket, headerIndex, bytes5.Length);
			headerIndex += bytes5.Length;
			var bytes6 = ConvertBytes(SOC);
			Array.Copy(bytes6, 0, rtcpPacket, headerIndex, bytes6.Length);
			headerIndex += bytes6.Length;
			var bytes7 = ConvertBytes(SSRC_1);
			Array.Copy(bytes7, 0, rtcpPacket, headerIndex, bytes7.Length);
			headerIndex += bytes7.Length;
			UInt32 row_8 = 0;
			row_8 |= FL_1;
			row_8 <<= 24;
			row_8 |= TPL_1;
			var bytes8 = ConvertBytes(row_8);
			Array.Copy(bytes8, 0, rtcpPacket, headerIndex, bytes8.Length);
			headerIndex += bytes8.Length;
			var bytes9 = ConvertBytes(EHSNR_1);
			Array.Copy(bytes9, 0, rtcpPacket, headerIndex, bytes9.Length);
			headerIndex += bytes9.Length;
			var bytes10 = ConvertBytes(Jitter_1);
			Array.Copy(bytes10, 0, rtcpPacket, headerIndex, bytes10.Length);
			headerIndex += bytes10.Length;
			var bytes11 = ConvertBytes(LSR_1);
			Array.Copy(bytes11, 0, rtcpPacket, headerIndex, bytes11.Length);
			headerIndex += bytes11.Length;
			var bytes12 = ConvertBytes(DLSR_1);
			Array.Copy(bytes12, 0, rtcpPacket, headerIndex, bytes12.Length);
			return rtcpPacket;
		}

		/// <summary>
		/// Reads the 13 rows in the order GetDataByte writes them, and fills the private NTP words
		/// of the new instance. Rows past the end of a short packet come back as 0.
		/// </summary>
		public static RTCPPacketSR Parse(byte[] data)
		{
			var pkt = new RTCPPacketSR(0);
			UInt32 header = Row(data, 0);
			pkt.V = (header & 0xC0000000) >> 30;
			pkt.P = (header & 0x10000000) >> 28;
			pkt.RC = (header & 0x1F000000) >> 24;
			pkt.PT = (header & 0x00FF0000) >> 16; //header of rtcp packet is 1 rtp row
			pkt.LENGTH = (header & 0x0000FFFF);
			pkt.SSRCS = Row(data, 1);
			pkt.NTP1 = Row(data, 2);
			pkt.NTP2 = Row(data, 3);
			pkt.RTP = Row(data, 4);
			pkt.SPC = Row(data, 5);
			pkt.SOC = Row(data, 6);
			pkt.SSRC_1 = Row(data, 7);
			UInt32 row_8 = Row(data, 8);
			pkt.FL_1 = (row_8 & 0xFF000000) >> 24;
			pkt.TPL_1 = row_8 & 0x000FFFFF;
			pkt.EHSNR_1 = Row(data, 9);
			pkt.Jitter_1 = Row(data, 10);
			pkt.LSR_1 = Row(data, 11);
			pkt.DLSR_1 = Row(data, 12);
			return pkt;
		}
	}
}
