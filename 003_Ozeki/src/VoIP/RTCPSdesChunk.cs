using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP {
    /// <summary>
    /// Represents a Source Description (SDES) chunk in an RTCP packet,
    /// consisting of an SSRC identifier followed by a list of SDES items
    /// terminated by a null byte and word aligned.
    /// </summary>
    internal class RTCPSdesChunk {
        public uint Ssrc; // source to which this SDES chunk belongs
        public RTCPSdesItem[] SdesItems;

        public RTCPSdesChunk(uint ssrc, RTCPSdesItem[] sdesItems) {
            Ssrc = ssrc;
            SdesItems = sdesItems;
        } // public RTCPSdesChunk(uint ssrc, RTCPSdesItem[] sdesItems) (ends)

        /// <summary>
        /// Serializes the SDES chunk into a byte array, including all SDES items
        /// and a final null byte for padding.
        /// </summary>
        public byte[] GetBytes() {
            // The size comes from GetLength, so the terminator and padding written below always
            // fit.
            var data = new byte[GetLength()];

            int offset = 0;
            var ssrcData = PacketOperations.BigEndianDWord(Ssrc);
            Buffer.BlockCopy(ssrcData, 0, data, offset, ssrcData.Length);
            offset += ssrcData.Length;

            foreach (var item in SdesItems) {
                byte[] itemData = item.GetBytes();
                Buffer.BlockCopy(itemData, 0, data, offset, itemData.Length);
                offset += itemData.Length;
            } // foreach (var item in SdesItems) (ends)

            // At least one zero byte always follows the items, even when they already end on a
            // word boundary. Four SSRC bytes plus a 4-byte item is 8; the terminator makes 9,
            // which is padded to 12.
            data[offset++] = 0x00; // terminate with a zero byte

            // pad to word boundary with zeros
            while (offset % 4 != 0) {
                data[offset++] = 0x00;
            } // while (offset % 4 != 0) (ends)

            return data;
        } // public byte[] GetBytes() (ends)

        /// <summary>
        /// Calculates the length in bytes of this chunk including SSRC, items, and padding.
        /// </summary>
        public int GetLength() {
            int itemsLength = SdesItems.Sum(i => i.GetLength());
            int length = 4 /* SSRC */ + itemsLength + 1 /* zero byte */;
            // Examples: 4 + 7 + 1 = 12 stays 12; 4 + 8 + 1 = 13 rounds up to 16.
            return (length + 3) & ~0x03; // round up to nearest 4-byte boundary
        } // public int GetLength() (ends)


        /// <summary>
        /// Parses an SDES chunk from a byte array at a given word offset.
        /// </summary>
        /// <param name="data">The packet bytes containing the SDES chunk.</param>
        /// <param name="wordOffset">Word offset where the chunk starts; updated to the next chunk position.</param>
        /// <returns>The parsed <see cref="RTCPSdesChunk"/>.</returns>
        public static RTCPSdesChunk Parse(byte[] data, ref int wordOffset) {
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            // After this read, wordOffset points at the first item byte.
            uint ssrc = RTCPPacket.ReadUInt32BigEndian(data, wordOffset++);
            List<RTCPSdesItem> sdesItems = new List<RTCPSdesItem>();

            int byteOffset = wordOffset * 4;
            // Items are read until a zero type byte. If data ends first, the loop stops with no
            // terminator consumed.
            while (byteOffset < data.Length) {
                if (data[byteOffset] == 0x00) { // terminating zero byte
                    byteOffset += 1;
                    break;
                } // if (data[byteOffset] == 0x00) (ends)

                var item = RTCPSdesItem.Parse(data, ref byteOffset);
                sdesItems.Add(item);
            } // while (byteOffset < data.Length) (ends)

            // Skip padding after zero-byte
            while (byteOffset % 4 != 0 && byteOffset < data.Length) {
                byteOffset++;
            } // while (byteOffset % 4 != 0 && byteOffset < data.Length) (ends)

            // Integer division rounds down, so an offset that ends off a word boundary (byte 13)
            // yields word 3. The caller's offset then points at the next chunk.
            wordOffset = byteOffset / 4; // convert back to words
            return new RTCPSdesChunk(ssrc, sdesItems.ToArray());
        } // public static RTCPSdesChunk Parse(byte[] data, ref int wordOffset) (ends)

    } // internal class RTCPSdesChunk (ends)
} // namespace Ozeki.VoIP (ends)
