using System;

namespace Ozeki.VoIP {
    /// <summary>
    /// Each RTCP reception report block is 24 octets of data, divided into six fields.
    /// </summary>
    public class RTCPReceptionReport {
        /// <summary>
        /// Field order matches the wire order used by GetBytes and Parse.
        /// </summary>
        public uint Ssrc;
        public byte FractionLost;
        public uint CumulativeLost;
        public uint ExtendedHighestSeq;
        public uint Jitter;
        public uint LastSrTimestamp;
        public uint DelaySinceLastSr;

        public byte[] GetBytes() {
            // Six 32-bit words, 24 bytes.
            var data = new byte[6 * 4];

            int offset = 0;

            // The offset passed here counts 32-bit words, not bytes, so it advances by one per
            // field.
            RTCPPacket.WriteUInt32BigEndian(data, offset++, Ssrc);

            // 1 byte fraction lost
            // 3 bytes cumulative lost (up to 2^24)
            uint fractionLostAndCumulativeLost =
                ((uint)FractionLost << 24) |
                (CumulativeLost & 0x00FFFFFF);
            // Only the low 24 bits of CumulativeLost are kept. For example, FractionLost 0x40 with
            // CumulativeLost 5 gives 0x40000005.
            RTCPPacket.WriteUInt32BigEndian(data, offset++, fractionLostAndCumulativeLost);

            // extended highest sequence number received
            RTCPPacket.WriteUInt32BigEndian(data, offset++, ExtendedHighestSeq);

            // interarrival jitter
            RTCPPacket.WriteUInt32BigEndian(data, offset++, Jitter);

            // last SR timestamp
            RTCPPacket.WriteUInt32BigEndian(data, offset++, LastSrTimestamp);

            // delay since last SR
            RTCPPacket.WriteUInt32BigEndian(data, offset++, DelaySinceLastSr);

            return data;
        } // public byte[] GetBytes() (ends)


        // Parse a single reception report starting at a given 32-bit word offset
        public static RTCPReceptionReport Parse(byte[] data, int wordOffset) {
            if (data is null)
                throw new ArgumentNullException(nameof(data));
            // The check covers all six words, so none of the reads below can run past the buffer.
            if (data.Length < (wordOffset + 6) * 4)
                throw new ArgumentException($"Data too short for RTCP Reception Report at word offset {wordOffset}.", nameof(data));

            var report = new RTCPReceptionReport {
                Ssrc = RTCPPacket.ReadUInt32BigEndian(data, wordOffset)
            };

            uint fractionAndCumulative = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 1);
            // Reverses the packing in GetBytes: the top byte is the fraction lost and the low 24
            // bits are the cumulative count.
            report.FractionLost = (byte)((fractionAndCumulative >> 24) & 0xFF);
            report.CumulativeLost = fractionAndCumulative & 0x00FFFFFF;

            report.ExtendedHighestSeq = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 2);
            report.Jitter = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 3);
            report.LastSrTimestamp = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 4);
            report.DelaySinceLastSr = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 5);

            return report;
        } // public static RTCPReceptionReport Parse(byte[] data, int wordOffset) (ends)


        /// <summary>
        /// Returns a human-readable string representation of the RTCP reception report,
        /// including SSRC, fraction lost, cumulative lost, jitter, and timestamps.
        /// </summary>
        public override string ToString() {
            return
                $"RTCPReceptionReport: " +
                $"SSRC={Ssrc}, " +
                $"FractionLost={FractionLost}, " +
                $"CumulativeLost={CumulativeLost}, " +
                $"ExtendedHighestSeq={ExtendedHighestSeq}, " +
                $"Jitter={Jitter}, " +
                $"LastSrTimestamp={LastSrTimestamp}, " +
                $"DelaySinceLastSr={DelaySinceLastSr}";
        } // public override string ToString() (ends)


    } // public class RTCPReceptionReport (ends)
} // namespace Ozeki.VoIP (ends)
