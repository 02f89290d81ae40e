/*
 * Wraps received RTCP bytes without decoding them. The header is parsed up front, GetBytes returns
 * the same array, and GetSsrc reads word 1 directly.
 */
using System;

namespace Ozeki.VoIP
{
    public class RTCPPacketRaw : RTCPPacket
    {
        public byte[] RawData;

        /// <summary>
        /// Data shorter than 4 bytes throws here, because the header is parsed at construction.
        /// </summary>
        public RTCPPacketRaw(byte[] data)
        {
            this.Header = RTCPPacketHeader.Parse(data);
            RawData = data;
        }

        public override byte[] GetBytes()
        {
            return RawData;
        }

        public override uint GetSsrc()
        {
            // SSRC follows the 4-byte RTCP header
            return ReadUInt32BigEndian(RawData, 1); // word index 1 (4 bytes after header)
        }

        /// <summary>
        /// Reads the 32-bit word just before a trailing tag of tagLength bytes. A 100-byte buffer
        /// with a 10-byte tag reads bytes 86 to 89. The result is an int, so a set top bit gives a
        /// negative value.
        /// </summary>
        public int GetEflagSrtcpIndex(int tagLength)
        {
            if (RawData.Length < 4 + tagLength)
                throw new ArgumentException("Buffer too short for SRTCP index.", nameof(tagLength));

            int indexOffset = RawData.Length - (4 + tagLength);
            return (RawData[indexOffset] << 24)
                 | (RawData[indexOffset + 1] << 16)
                 | (RawData[indexOffset + 2] << 8)
                 | (RawData[indexOffset + 3]);
        }

        public static RTCPPacketRaw From(RTCPPacket packet)
        {
            return new RTCPPacketRaw(packet.GetBytes());
        }
    }
}
