/*
 * Base for RTCP packet types: a parsed or built header, the packet type taken from it, and
 * serialization through GetBytes. The static helpers read and write big-endian 32-bit values at
 * word offsets and throw on a null or short buffer.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Buffers.Binary;

namespace Ozeki.VoIP
{
    public abstract class RTCPPacket : IPacket
    {
        public RTCPPacketHeader Header;
        public abstract uint GetSsrc();
        public abstract byte[] GetBytes();

        public RTCPPacketType PacketType
        {
            get { return (RTCPPacketType)Header.PacketType; }
        }

        /// <summary>
        /// Serializes again on every access.
        /// </summary>
        public byte[] Bytes
        {
            get { return GetBytes(); }
        }

        // ---------------------------------------------
        // Binary Helpers
        // ---------------------------------------------
        internal static uint ReadUInt32BigEndian(byte[] buffer, int wordOffset)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            // Offsets count 32-bit words: word 1 is bytes 4 to 7.
            int byteOffset = wordOffset * 4;
            if (buffer.Length < byteOffset + 4)
                throw new ArgumentException($"Buffer too short at word offset {wordOffset}.", nameof(buffer));

            return BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(byteOffset, 4));
        }

        internal static void WriteUInt32BigEndian(byte[] buffer, int wordOffset, uint value)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            int byteOffset = wordOffset * 4;
            if (buffer.Length < byteOffset + 4)
                throw new ArgumentException($"Buffer too short at word offset {wordOffset}.", nameof(buffer));

            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(byteOffset, 4), value);
        }
    }
}
