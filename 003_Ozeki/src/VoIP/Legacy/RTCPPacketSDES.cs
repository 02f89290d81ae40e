/*
 * Builds a 12-byte packet of type 202 whose header length field is 2. It holds the sender's SSRC
 * and then a fixed final word. Parse ignores its data and returns a packet with SSRC 0.
 */
using System;

namespace Ozeki.VoIP.Legacy
{
	internal class RTCPPacketSDES : RTCPPacket
	{
		public RTCPPacketSDES(uint selfSSRCS)
		{
			V = 2;
			P = 0;
			PT = 202;
			SSRCS = selfSSRCS;
		}

		public override byte[] GetDataByte()
		{
			int idx = 0;
			LENGTH = 3;
			int ssize = (int)(LENGTH * 4);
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
			byte[] tmpData = [0x01, 0x00, 0x00, 0x00];
			Array.Copy(tmpData, 0, rtcpPacket, idx, tmpData.Length);
			return rtcpPacket;
		}

		public static RTCPPacketSDES Parse(byte[] data)
		{
			var pkt = new RTCPPacketSDES(0);
			return pkt;
		}
	}
}
