/*
 * Groups several RTCP packets into one compound packet. GetBytes concatenates their serialized
 * forms in order. Parse walks a datagram packet by packet using each header's length and builds
 * typed packets for SR, RR, SDES and BYE. The compound takes its Header from the first packet it
 * holds.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class RTCPPacketCompound : RTCPPacket
    {
        public RTCPPacket[] Packets;

        /// <summary>
        /// Needs at least one packet; an empty array throws here, including when Parse recognized
        /// nothing.
        /// </summary>
        public RTCPPacketCompound(RTCPPacket[] packets)
        {
            this.Header = packets[0].Header;
            Packets = packets;
        }

        public override uint GetSsrc()
        {
            // This compound packet only contains one SSRC header
            // Let's assume the first packet is the sender
            return Packets[0].GetSsrc();
        }

        /// <summary>
        /// Order is kept, so the first packet (SR or RR when built by the manager) leads the
        /// datagram.
        /// </summary>
        public override byte[] GetBytes()
        {
            var byteArrays = new List<byte[]>(Packets.Length);
            int totalLength = 0;

            // Get serialized bytes of all packets and calculate total length
            for (int i = 0; i < Packets.Length; i++)
            {
                var packetBytes = Packets[i].GetBytes();
                byteArrays.Add(packetBytes);
                totalLength += packetBytes.Length;
            }

            // Allocate array once
            var combined = new byte[totalLength];

            // Copy bytes
            int offset = 0;
            foreach (var arr in byteArrays)
            {
                Buffer.BlockCopy(arr, 0, combined, offset, arr.Length);
                offset += arr.Length;
            }

            return combined;

        }

        public static RTCPPacketCompound Parse(byte[] data)
        {
            var packets = new List<RTCPPacket>();

            int offset = 0;
            while (offset + 4 <= data.Length)
            {
                // Read header (4 bytes)
                uint header = ReadUInt32BigEndian(data, offset / 4);

                int version = (int)((header >> 30) & 0b11);
                // A word without version 2 ends parsing; anything after it is dropped.
                if (version != 2)
                    break; // invalid or padding start

                // The length field counts words minus one: a field of 6 means 7 words, or 28
                // bytes.
                int pktLen = ((int)(header & 0xFFFF) + 1) * 4; // length in bytes

                // A packet that claims to run past the buffer ends parsing instead of being read
                // partly.
                if (offset + pktLen > data.Length)
                    break; // incomplete packet (should not happen)

                // Extract packet bytes
                var single = new byte[pktLen];
                Buffer.BlockCopy(data, offset, single, 0, pktLen);

                // Parse by RTCP type
                RTCPPacket parsed = ParsePacket(single);
                // Unknown types and packets whose parser threw come back as null and are skipped.
                if (parsed != null)
                    packets.Add(parsed);

                offset += pktLen;
            }

            return new RTCPPacketCompound(packets.ToArray());
        }

        private static RTCPPacket ParsePacket(byte[] data)
        {
            try
            {
                int pt = (int)((ReadUInt32BigEndian(data, 0) >> 16) & 0xFF);

                switch (pt)
                {
                    case 200: return RTCPPacketSR.Parse(data);
                    case 201: return RTCPPacketRR.Parse(data);
                    case 202: return RTCPPacketSDES.Parse(data);
                    case 203: return RTCPPacketBYE.Parse(data);

                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
