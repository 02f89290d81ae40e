using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An RTP packet (RFC 3550 section 5.1): the fixed header, the contributing sources and the
    /// payload. <see cref="Bytes"/> writes it; <see cref="Decode"/> reads it.
    /// </summary>
    public class RTPPacket
    {
        private byte[] _payload = new byte[0];

        /// <summary>The size of the fixed header.</summary>
        public const int HeaderLength = 12;

        /// <summary>The marker bit (0 or 1).</summary>
        public uint Marker { get; set; }

        /// <summary>The 7-bit payload type.</summary>
        public int PayloadType { get; set; }

        /// <summary>The sequence number.</summary>
        public ushort SequenceNumber { get; set; }

        /// <summary>The media timestamp.</summary>
        public uint Timestamp { get; set; }

        /// <summary>The synchronization source.</summary>
        public uint SSRCIdentifier { get; set; }

        /// <summary>The contributing sources (at most 15).</summary>
        public List<uint> CSRCList { get; private set; } = new List<uint>();

        /// <summary>The payload (padding and header extension left out).</summary>
        public byte[] Payload => _payload;

        /// <summary>The length of the payload.</summary>
        public uint PayloadLength => (uint)_payload.Length;

        /// <summary>True when the bytes given to <see cref="Decode"/> were no RTP packet.</summary>
        public bool ErrorPacket { get; private set; }

        /// <summary>
        /// Sets the payload to the first length bytes of data.
        /// </summary>
        public void SetPayload(byte[] data, int length)
        {
            _payload = new byte[length];
            Array.Copy(data, _payload, length);
        }

        /// <summary>
        /// The packet on the wire: version 2, no padding, no extension.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                int csrcCount = Math.Min(CSRCList.Count, 15);
                byte[] bytes = new byte[HeaderLength + csrcCount * 4 + _payload.Length];
                bytes[0] = (byte)(0x80 | csrcCount);
                bytes[1] = (byte)(((Marker & 1) << 7) | ((uint)PayloadType & 0x7F));
                BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(2), SequenceNumber);
                BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(4), Timestamp);
                BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(8), SSRCIdentifier);
                for (int i = 0; i < csrcCount; i++)
                {
                    BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(HeaderLength + i * 4), CSRCList[i]);
                }
                Array.Copy(_payload, 0, bytes, HeaderLength + csrcCount * 4, _payload.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Reads a packet. Bytes that are not a version 2 RTP packet, or whose CSRC list, header
        /// extension or padding run past the end, give a packet with <see cref="ErrorPacket"/> set.
        /// </summary>
        public static RTPPacket Decode(byte[] data)
        {
            RTPPacket packet = new RTPPacket();
            if (!RTPPacketRaw.TryGetPayloadBounds(data, out int offset, out int length))
            {
                packet.ErrorPacket = true;
                return packet;
            }
            packet.Marker = (uint)(data[1] >> 7);
            packet.PayloadType = data[1] & 0x7F;
            packet.SequenceNumber = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2));
            packet.Timestamp = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(4));
            packet.SSRCIdentifier = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(8));
            for (int i = 0; i < (data[0] & 0x0F); i++)
            {
                packet.CSRCList.Add(BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(HeaderLength + i * 4)));
            }
            packet._payload = data.AsSpan(offset, length).ToArray();
            return packet;
        }
    }

    /// <summary>
    /// An RTP packet as it travels: its bytes, with the header fields read from them.
    /// </summary>
    public class RTPPacketRaw : IPacket
    {
        /// <summary>
        /// Wraps the bytes of a packet.
        /// </summary>
        public RTPPacketRaw(byte[] data)
        {
            Bytes = data;
        }

        /// <summary>The bytes of the packet (replaced when it is encrypted or decrypted).</summary>
        public byte[] Bytes { get; set; }

        /// <summary>The payload type.</summary>
        public int PayloadType => Bytes[1] & 0x7F;

        /// <summary>The sequence number.</summary>
        public ushort SequenceNumber => BinaryPrimitives.ReadUInt16BigEndian(Bytes.AsSpan(2));

        /// <summary>The media timestamp.</summary>
        public uint Timestamp => BinaryPrimitives.ReadUInt32BigEndian(Bytes.AsSpan(4));

        /// <summary>The synchronization source.</summary>
        public uint Ssrc => BinaryPrimitives.ReadUInt32BigEndian(Bytes.AsSpan(8));

        /// <summary>The payload (empty when the packet is malformed).</summary>
        public byte[] Payload => TryGetPayloadBounds(Bytes, out int offset, out int length)
            ? Bytes.AsSpan(offset, length).ToArray() : new byte[0];

        /// <summary>
        /// The bytes of the packet.
        /// </summary>
        public byte[] GetPacketBytes()
        {
            return Bytes;
        }

        /// <summary>
        /// Finds the payload of an RTP packet: after the fixed header, the CSRC list and the header
        /// extension, before the padding. False when the bytes are no version 2 RTP packet.
        /// </summary>
        internal static bool TryGetPayloadBounds(byte[] data, out int offset, out int length)
        {
            offset = 0;
            length = 0;
            if (data == null || data.Length < RTPPacket.HeaderLength || (data[0] >> 6) != 2)
            {
                return false;
            }
            offset = RTPPacket.HeaderLength + (data[0] & 0x0F) * 4;
            if ((data[0] & 0x10) != 0)
            {
                if (data.Length < offset + 4)
                {
                    return false;
                }
                offset += 4 + BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(offset + 2)) * 4;
            }
            int end = data.Length;
            if ((data[0] & 0x20) != 0 && end > offset)
            {
                end -= data[end - 1];
            }
            if (offset > end || ((data[0] & 0x20) != 0 && data[data.Length - 1] == 0))
            {
                return false;
            }
            length = end - offset;
            return true;
        }
    }

    /// <summary>
    /// A received RTP packet and its sender.
    /// </summary>
    public class RTPPacketArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public RTPPacketArgs(RTPPacketRaw packet, IPEndPoint remoteEndPoint)
        {
            RTPPacket = packet;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>The packet.</summary>
        public RTPPacketRaw RTPPacket { get; private set; }

        /// <summary>The sender.</summary>
        public IPEndPoint RemoteEndPoint { get; private set; }
    }

    /// <summary>
    /// A received RTCP packet and its sender.
    /// </summary>
    public class RTCPPacketArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public RTCPPacketArgs(RTCPPacketRaw packet, IPEndPoint remoteEndPoint)
        {
            RTCPPacket = packet;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>The packet.</summary>
        public RTCPPacketRaw RTCPPacket { get; private set; }

        /// <summary>The sender.</summary>
        public IPEndPoint RemoteEndPoint { get; private set; }
    }
}
