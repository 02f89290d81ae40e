/*
 * Builds an 8-byte packet of type 203 that holds one header word, whose length field is 1,
 * followed by the sender's SSRC. Parse ignores its input and returns a packet with SSRC 0.
 */
using System;

namespace Ozeki.VoIP.Legacy
{
	internal class RTCPPacketBye : RTCPPacket
	{
		public RTCPPacketBye(uint selfSSRCS)
		{
			V = 2;
			PT = (uint)203;
			SSRCS = selfSSRCS;
		}

		public override byte[] GetDataByte()
		{
			int idx = 0;
			LENGTH = 2;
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
			Array.Copy(ConvertBytes(row), 0, rtcpPacket, idx, 4);
			idx += 4;
			Array.Copy(ConvertBytes(SSRCS), 0, rtcpPacket, idx, 4);
			return rtcpPacket;
		}

		public static RTCPPacketBye Parse(byte[] data)
		{
			var pkt = new RTCPPacketBye(0);
			return pkt;
		}

	}
}
