using System;

namespace Ozeki.VoIP {
    /// <summary>
    /// Five-word sender information block of a sender report: 64-bit NTP time, RTP timestamp, and
    /// packet and octet counts.
    /// </summary>
    public class RTCPSenderInformation {
        /// <summary>
        /// NTP time zero; Msw counts whole seconds from this point.
        /// </summary>
        private readonly DateTime UtcEpoch1900 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public uint NtpTimestampMsw; // Most Significant Word
        public uint NtpTimestampLsw; // Least Significant Word
        public uint RtpTimestamp; // RTP timestamp whose clock is in the same units and with the same random offset as the RTP timestamps when actually sending data
        public uint SenderPacketCount; // The total number of RTP data packets transmitted by the sender since starting transmission up until the time this SR packet was generated
        public uint SenderOctetCount; // The total number of payload octets (i.e., not including header or padding) transmitted in RTP data packets by the sender

        /// <summary>
        /// This is the 32 bits of the NTP timestamp
        /// that are represented in the SR and RR packets.
        /// </summary>
        public uint LsrTimestamp => (NtpTimestampMsw << 16) | (NtpTimestampLsw >> 16);

        /// <summary>
        /// 64bit NTP timestamp in UTC time scale
        /// </summary>
        public ulong NtpTimestamp {
            get {
                return ((ulong)NtpTimestampMsw << 32) | NtpTimestampLsw;
            }
            set {
                NtpTimestampMsw = (uint)(value >> 32);
                NtpTimestampLsw = (uint)(value & 0xffffffffu);
            }
        } // public ulong NtpTimestamp (ends)

        /// <summary>
        /// Conversion to UTC time
        /// </summary>
        public DateTime NtpTimestampUtc {
            get {
                uint seconds = NtpTimestampMsw;
                // Lsw is a binary fraction of a second over 2^32; 0x80000000 is half a second.
                double fraction = NtpTimestampLsw / 4_294_967_296.0;

                return UtcEpoch1900.AddSeconds(seconds + fraction);
            }
            set {
                // Local or unspecified times are converted to UTC before the offset is taken.
                var t = value.ToUniversalTime() - UtcEpoch1900;
                NtpTimestampMsw = (uint)t.TotalSeconds;
                double f = t.TotalSeconds - Math.Floor(t.TotalSeconds);
                // A quarter-second fraction becomes 0x40000000.
                NtpTimestampLsw = (uint)(f * 4_294_967_296.0);
            }
        } // public DateTime NtpTimestampUtc (ends)


        public byte[] GetBytes() {
            // Five words, 20 bytes.
            byte[] data = new byte[5 * sizeof(uint)];

            int i = 0;
            RTCPPacket.WriteUInt32BigEndian(data, i++, NtpTimestampMsw);
            RTCPPacket.WriteUInt32BigEndian(data, i++, NtpTimestampLsw);
            RTCPPacket.WriteUInt32BigEndian(data, i++, RtpTimestamp);
            RTCPPacket.WriteUInt32BigEndian(data, i++, SenderPacketCount);
            RTCPPacket.WriteUInt32BigEndian(data, i++, SenderOctetCount);

            return data;
        } // public byte[] GetBytes() (ends)

        /// <summary>
        /// Parse a RTCPSenderInformation structure from a byte array
        /// 1) set wordOffset to senderInfo index in the packet
        /// 2) check before passing to this method that we have enough data
        /// </summary>
        public static RTCPSenderInformation Parse(byte[] data, int wordOffset) {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            // The check covers all five words read below.
            if (data.Length < (wordOffset + 5) * 4)
                throw new ArgumentException($"Buffer too short for RTCP Sender Information at word offset {wordOffset}.", nameof(data));

            return new RTCPSenderInformation {
                NtpTimestampMsw = RTCPPacket.ReadUInt32BigEndian(data, wordOffset),
                NtpTimestampLsw = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 1),
                RtpTimestamp = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 2),
                SenderPacketCount = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 3),
                SenderOctetCount = RTCPPacket.ReadUInt32BigEndian(data, wordOffset + 4)
            };
        } // public static RTCPSenderInformation Parse(byte[] data, int wordOffset) (ends)


        public override string ToString() {
            return
                $"RTCPSenderInformation: " +
                $"NtpTimestamp={NtpTimestampUtc:s} " +
                $"RtpTimestamp={RtpTimestamp} " +
                $"SenderPacketCount={SenderPacketCount} " +
                $"SenderOctetCount={SenderOctetCount}";
        } // public override string ToString() (ends)

    } // public class RTCPSenderInformation (ends)
} // namespace Ozeki.VoIP (ends)
