using System;
using System.Buffers.Binary;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The RTCP packet types (RFC 3550 section 12.1).
    /// </summary>
    public enum RTCPPacketType
    {
        /// <summary>Sender report.</summary>
        SR = 200,
        /// <summary>Receiver report.</summary>
        RR = 201,
        /// <summary>Source description.</summary>
        SDES = 202,
        /// <summary>Goodbye.</summary>
        BYE = 203,
        /// <summary>Application-defined.</summary>
        APP = 204
    }

    /// <summary>
    /// The SDES item types (RFC 3550 section 12.2).
    /// </summary>
    public enum SdesType
    {
        /// <summary>End of the item list.</summary>
        End = 0,
        /// <summary>Canonical name.</summary>
        CName = 1,
        /// <summary>User name.</summary>
        Name = 2,
        /// <summary>E-mail address.</summary>
        Email = 3,
        /// <summary>Phone number.</summary>
        Phone = 4,
        /// <summary>Location.</summary>
        Loc = 5,
        /// <summary>Application or tool name.</summary>
        Tool = 6,
        /// <summary>Notice.</summary>
        Note = 7,
        /// <summary>Private extension.</summary>
        Priv = 8
    }

    /// <summary>
    /// Writes numbers in network byte order.
    /// </summary>
    internal static class PacketOperations
    {
        /// <summary>The four big-endian bytes of a 32-bit word.</summary>
        public static byte[] BigEndianDWord(uint value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return bytes;
        }
    }

    /// <summary>
    /// Reads numbers in network byte order.
    /// </summary>
    internal static class Bigendian
    {
        /// <summary>The 32-bit word at the byte offset.</summary>
        public static uint BigendianToUInt32(byte[] data, int offset)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset, 4));
        }
    }
}
