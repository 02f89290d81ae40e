using System;
using System.Text;

namespace Ozeki.VoIP {
    /// <summary>
    /// RTCP packet SDES item
    /// The SDES item consists of a type, followed by the length of the item and its data (total 32-bit words)
    /// </summary>
    internal class RTCPSdesItem {
        /// <summary>
        /// Type code of the canonical name item.
        /// </summary>
        public const int TYPE_CNAME = 0x01;

        public byte Type;
        public byte[] Data;
        public string DataStr => Encoding.UTF8.GetString(Data);


        public RTCPSdesItem(byte type, string data) {
            byte[] valueBytes = Encoding.UTF8.GetBytes(data);
            // The length field is one byte, so the UTF-8 encoded value is capped at 255 bytes.
            // Bytes are counted, not characters: 128 two-byte characters already fail.
            if (valueBytes.Length > 0xFF)
                throw new ArgumentException("SDES item data too long (max 255 bytes).");

            Type = type;
            Data = valueBytes;
        } // public RTCPSdesItem(byte type, string data) (ends)


        /// <summary>
        /// The caller's array is stored as given, so later changes to it also change this item.
        /// </summary>
        public RTCPSdesItem(byte type, byte[] data) {
            if (data.Length > 0xFF)
                throw new ArgumentException("SDES item data too long (max 255 bytes).");

            Type = type;
            Data = data;
        } // public RTCPSdesItem(byte type, byte[] data) (ends)


        /// <summary>
        /// Serializes the SDES item (Type + Length + Value) into a byte array.
        /// </summary>
        public byte[] GetBytes() {
            var data = new byte[GetLength()];
            data[0] = Type;
            // The cast cannot truncate because both constructors reject values longer than 255
            // bytes.
            data[1] = (byte)Data.Length;
            Buffer.BlockCopy(Data, 0, data, 2, Data.Length);

            return data;
        } // public byte[] GetBytes() (ends)


        /// <summary>
        /// Gets the total length in bytes of this SDES item (header + value).
        /// </summary>
        public int GetLength() {
            // A 5-byte value takes 7 bytes.
            return 2 /* type + length */ + Data.Length;
        } // public int GetLength() (ends)


        /// <summary>
        /// Parses a single SDES item from the byte array.
        /// </summary>
        public static RTCPSdesItem Parse(byte[] data, ref int byteOffset) {
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            if (byteOffset + 2 > data.Length)
                throw new ArgumentException($"Buffer too short for SDES item header at offset {byteOffset}.", nameof(data));

            byte type = data[byteOffset++];
            byte valueLength = data[byteOffset++];

            // If this throws, byteOffset has already moved past the two header bytes.
            if (byteOffset + valueLength > data.Length)
                throw new ArgumentException($"Buffer too short for SDES item value at offset {byteOffset}.", nameof(data));

            byte[] value = new byte[valueLength];
            Buffer.BlockCopy(data, byteOffset, value, 0, valueLength);
            byteOffset += valueLength;

            // valueLength comes from one byte, so it is at most 255 and the constructor check
            // cannot fail here.
            return new RTCPSdesItem(type, value);
        } // public static RTCPSdesItem Parse(byte[] data, ref int byteOffset) (ends)

    } // internal class RTCPSdesItem (ends)
} // namespace Ozeki.VoIP (ends)
