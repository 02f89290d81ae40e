/*
 * Reads and writes the first 32-bit word shared by every RTCP packet: 2 bits of version, 1 bit of
 * padding, 5 bits of count, 8 bits of packet type and 16 bits of length, in that order from the
 * top bit down.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class RTCPPacketHeader
    {
        public int Version = 2;
        public bool Padding;
        public int ReceptionReportCount;
        public int PacketType;
        public ushort Length;

        public static RTCPPacketHeader Parse(byte[] data)
        {
            if (data == null) throw new System.ArgumentNullException(nameof(data));
            if (data.Length < 4) throw new System.ArgumentException("RTCP header must be at least 4 bytes long.", nameof(data));

            var header = new RTCPPacketHeader();
            uint headerDw = Bigendian.BigendianToUInt32(data, 0);

            header.Version = (int)((headerDw >> 30) & 0x3);
            header.Padding = ((headerDw >> 29) & 0x1) == 1;
            header.ReceptionReportCount = (int)((headerDw >> 24) & 0x1F);
            header.PacketType = (int)((headerDw >> 16) & 0xFF);
            // Length is in 32-bit words minus one, not bytes.
            header.Length = (ushort)(headerDw & 0xFFFF);

            return header;
        }

        public byte[] GetData()
        {
            // Each field is masked to its width before shifting. For example, version 2, count 1,
            // type 201 and length 7 give 0x81C90007.
            return PacketOperations.BigEndianDWord(
                (uint)(((Version & 0x3) << 30) |
                ((Padding ? 1 : 0) << 29) |
                ((ReceptionReportCount & 0x1F) << 24) |
                ((PacketType & 0xFF) << 16) |
                Length));
        }
    }
}
