/*
 * Protects RTP and RTCP packets with SRTP and SRTCP: AES counter-mode encryption and a truncated
 * HMAC-SHA1 tag. A CryptoDescription splits the 30 bytes of an a=crypto line into master key and
 * salt. Each SRTPCrypto makes two SessionKeys from two such descriptions, one for the local side
 * and one for the remote side. Outgoing packets use the local keys and incoming packets use the
 * remote keys. For RTP, the 48-bit packet index is the rollover counter joined to the sequence
 * number. The object keeps that counter separately for each direction, and one lock guards the
 * counters while a packet is handled.
 */
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The keys of one direction of an SRTP stream as SDP security descriptions give them
    /// (RFC 4568 a=crypto): the tag, the suite (AES_CM_128_HMAC_SHA1_80 or _32) and the 16-byte
    /// master key followed by the 14-byte master salt.
    /// </summary>
    public class CryptoDescription
    {
        /// <summary>
        /// Creates the description.
        /// </summary>
        public CryptoDescription(int tag, string cryptoSuite, byte[] keyAndSalt)
        {
            // A null array or any length other than 16 + 14 throws, so MasterKey and MasterSalt
            // always hold exactly 16 and 14 bytes.
            if (keyAndSalt == null || keyAndSalt.Length != 30)
            {
                throw new ArgumentException("The master key and salt must be 30 bytes.", nameof(keyAndSalt));
            }
            Tag = tag;
            CryptoSuite = cryptoSuite;
            MasterKey = keyAndSalt.AsSpan(0, 16).ToArray();
            MasterSalt = keyAndSalt.AsSpan(16, 14).ToArray();
        }

        /// <summary>The a=crypto tag.</summary>
        public int Tag { get; private set; }

        /// <summary>The crypto suite.</summary>
        public string CryptoSuite { get; private set; }

        /// <summary>The master key (16 bytes).</summary>
        public byte[] MasterKey { get; private set; }

        /// <summary>The master salt (14 bytes).</summary>
        public byte[] MasterSalt { get; private set; }

        /// <summary>
        /// "tag suite inline:key-and-salt" as in a=crypto.
        /// </summary>
        public override string ToString()
        {
            // Rebuilds the same 30-byte key-and-salt layout that the constructor split, so
            // ToString gives back the inline value it was made from.
            byte[] keyAndSalt = new byte[30];
            MasterKey.CopyTo(keyAndSalt, 0);
            MasterSalt.CopyTo(keyAndSalt, 16);
            return Tag + " " + CryptoSuite + " inline:" + Convert.ToBase64String(keyAndSalt);
        }
    }

    /// <summary>
    /// SRTP and SRTCP (RFC 3711) with AES in counter mode and HMAC-SHA1: packets sent are
    /// encrypted and authenticated with the local keys, packets received are checked and
    /// decrypted with the remote keys (null when the check fails).
    /// </summary>
    internal class SRTPCrypto : IRTPCrypto
    {
        private readonly SessionKeys _local;
        private readonly SessionKeys _remote;
        /// <summary>
        /// Held by both RTP methods and by RTCP Encrypt, so the counters below change under one
        /// lock.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Rollover counter for sending; it goes up by one each time the outgoing sequence number
        /// wraps.
        /// </summary>
        private uint _sendRoc;
        private ushort _lastSentSeq;
        private bool _sent;
        /// <summary>
        /// Receive-side rollover counter and highest sequence number seen; they are trusted only
        /// once _received is true.
        /// </summary>
        private uint _receiveRoc;
        private ushort _highestSeq;
        private bool _received;
        /// <summary>
        /// Index of the next outgoing SRTCP packet; only its low 31 bits are sent.
        /// </summary>
        private uint _srtcpIndex;

        public SRTPCrypto(CryptoDescription local, CryptoDescription remote)
        {
            _local = new SessionKeys(local);
            _remote = new SessionKeys(remote);
        }

        public RTPPacketRaw Encrypt(RTPPacketRaw packet)
        {
            lock (_sync)
            {
                byte[] data = packet.Bytes;
                if (!RTPPacketRaw.TryGetPayloadBounds(data, out int offset, out _))
                {
                    // When the payload bounds cannot be found, the packet goes back as it was,
                    // with no encryption and no tag.
                    return packet;
                }
                ushort seq = packet.SequenceNumber;
                // Detects a wrap by a backward jump of more than half the sequence space: last
                // 65535, now 0 gives 65535 > 32768, so the counter goes up.
                if (_sent && seq < _lastSentSeq && _lastSentSeq - seq > 32768)
                {
                    _sendRoc++;
                }
                _sent = true;
                _lastSentSeq = seq;
                // Extra room at the end for the authentication tag, 4 or 10 bytes.
                byte[] output = new byte[data.Length + _local.TagLength];
                data.CopyTo(output, 0);
                // Only the payload is encrypted; the RTP header stays in clear. The index is
                // roc·65536 + seq.
                _local.Transform(_local.RtpKey, _local.RtpSalt, packet.Ssrc, ((ulong)_sendRoc << 16) | seq, output, offset, data.Length - offset);
                // The tag covers the header and the encrypted payload, plus the counter appended
                // as a 32-bit big-endian value.
                byte[] tag = _local.Tag(_local.RtpAuth, output.AsSpan(0, data.Length), _sendRoc, _local.TagLength);
                tag.CopyTo(output, data.Length);
                packet.Bytes = output;
                return packet;
            }
        }

        public RTPPacketRaw Decrypt(RTPPacketRaw packet)
        {
            lock (_sync)
            {
                byte[] data = packet.Bytes;
                int length = data.Length - _remote.TagLength;
                // The packet is too short to hold a full header once the tag is removed, so it is
                // dropped.
                if (length < RTPPacket.HeaderLength)
                {
                    return null;
                }
                ushort seq = packet.SequenceNumber;
                uint roc = _receiveRoc;
                if (_received)
                {
                    // Guesses the sender's counter from the highest sequence number seen. Highest
                    // 100 and seq 65500 give 65400 > 32768, so the packet is from before the wrap
                    // and roc is one less.
                    if (_highestSeq < 32768 && seq - _highestSeq > 32768)
                    {
                        roc--;
                    }
                    else if (_highestSeq >= 32768 && _highestSeq - 32768 > seq)
                    {
                        // Highest 65000 and seq 10: 65000 - 32768 = 32232 > 10, so the packet is
                        // after a wrap and roc is one more.
                        roc++;
                    }
                }
                byte[] tag = _remote.Tag(_remote.RtpAuth, data.AsSpan(0, length), roc, _remote.TagLength);
                // Compares in constant time; a mismatch returns null and leaves the counters
                // untouched.
                if (!CryptographicOperations.FixedTimeEquals(tag, data.AsSpan(length)))
                {
                    return null;
                }
                byte[] output = data.AsSpan(0, length).ToArray();
                // Skips the 12-byte fixed header and the CSRC list; a CSRC count of 2 gives offset
                // 20.
                int offset = RTPPacket.HeaderLength + (output[0] & 0x0F) * 4;
                if ((output[0] & 0x10) != 0 && output.Length >= offset + 4)
                {
                    // With the X bit set, skips the 4-byte extension header and its length in
                    // 32-bit words. A length of 3 at offset 20 gives 20 + 4 + 12 = 36.
                    offset += 4 + BinaryPrimitives.ReadUInt16BigEndian(output.AsSpan(offset + 2)) * 4;
                }
                _remote.Transform(_remote.RtpKey, _remote.RtpSalt, packet.Ssrc, ((ulong)roc << 16) | seq, output, offset, output.Length - offset);
                // Moves the stored state forward only for the first packet, a packet after a wrap,
                // or a higher sequence in the same cycle. Late packets do not move it back.
                if (!_received || roc == _receiveRoc + 1 || (roc == _receiveRoc && seq > _highestSeq))
                {
                    _receiveRoc = roc;
                    _highestSeq = seq;
                }
                _received = true;
                packet.Bytes = output;
                return packet;
            }
        }

        public RTCPPacketRaw Encrypt(RTCPPacketRaw packet)
        {
            lock (_sync)
            {
                byte[] data = packet.GetBytes();
                // Reads the current index and then increments it; the mask keeps 31 bits because
                // the top bit of the word carries the encryption flag.
                uint index = _srtcpIndex++ & 0x7FFFFFFF;
                // Adds room for the 4-byte E-flag-and-index word and a 10-byte tag.
                byte[] output = new byte[data.Length + 4 + 10];
                data.CopyTo(output, 0);
                // The first 8 bytes, the RTCP header and the sender SSRC, stay in clear.
                _local.Transform(_local.RtcpKey, _local.RtcpSalt, packet.GetSsrc(), index, output, 8, data.Length - 8);
                BinaryPrimitives.WriteUInt32BigEndian(output.AsSpan(data.Length), 0x80000000 | index);
                // The tag covers the encrypted packet and the index word, with no counter
                // appended.
                byte[] tag = _local.Tag(_local.RtcpAuth, output.AsSpan(0, data.Length + 4), null, 10);
                tag.CopyTo(output, data.Length + 4);
                return new RTCPPacketRaw(output);
            }
        }

        public RTCPPacketRaw Decrypt(RTCPPacketRaw packet)
        {
            byte[] data = packet.GetBytes();
            int length = data.Length - 10;
            // A valid packet needs at least the 8 clear bytes plus the 4-byte index word once the
            // tag is removed.
            if (length < 12)
            {
                return null;
            }
            byte[] tag = _remote.Tag(_remote.RtcpAuth, data.AsSpan(0, length), null, 10);
            if (!CryptographicOperations.FixedTimeEquals(tag, data.AsSpan(length)))
            {
                return null;
            }
            uint word = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(length - 4));
            byte[] output = data.AsSpan(0, length - 4).ToArray();
            // Decrypts only when the E bit is set; otherwise the packet is returned with the index
            // word removed.
            if ((word & 0x80000000) != 0)
            {
                _remote.Transform(_remote.RtcpKey, _remote.RtcpSalt, packet.GetSsrc(), word & 0x7FFFFFFF, output, 8, output.Length - 8);
            }
            return new RTCPPacketRaw(output);
        }

        /// <summary>
        /// The session keys derived from one master key and salt (RFC 3711 4.3, key derivation
        /// rate 0).
        /// </summary>
        private class SessionKeys
        {
            /// <summary>
            /// Keyed with the master key and used only to derive the session keys in the
            /// constructor.
            /// </summary>
            private readonly Aes _master = Aes.Create();

            public SessionKeys(CryptoDescription description)
            {
                _master.Key = description.MasterKey;
                // A suite ending in "_32" gives a 4-byte RTP tag. Any other suite, or none, gives
                // 10 bytes.
                TagLength = description.CryptoSuite != null && description.CryptoSuite.EndsWith("_32") ? 4 : 10;
                // Labels 0 to 5 pick the RTP key, auth key and salt, then the same three for RTCP.
                // The lengths are 16, 20 and 14 bytes.
                RtpKey = CreateKey(Derive(description.MasterSalt, 0, 16));
                RtpAuth = Derive(description.MasterSalt, 1, 20);
                RtpSalt = Derive(description.MasterSalt, 2, 14);
                RtcpKey = CreateKey(Derive(description.MasterSalt, 3, 16));
                RtcpAuth = Derive(description.MasterSalt, 4, 20);
                RtcpSalt = Derive(description.MasterSalt, 5, 14);
            }

            public int TagLength { get; private set; }
            public Aes RtpKey { get; private set; }
            public byte[] RtpAuth { get; private set; }
            public byte[] RtpSalt { get; private set; }
            public Aes RtcpKey { get; private set; }
            public byte[] RtcpAuth { get; private set; }
            public byte[] RtcpSalt { get; private set; }

            private byte[] Derive(byte[] masterSalt, byte label, int length)
            {
                byte[] iv = new byte[16];
                masterSalt.CopyTo(iv, 0);
                // With a derivation rate of 0 the index term is zero, so only the label is XORed
                // in, at byte 7 of the salt.
                iv[7] ^= label;
                return KeyStream(_master, iv, length);
            }

            private static Aes CreateKey(byte[] key)
            {
                Aes aes = Aes.Create();
                aes.Key = key;
                return aes;
            }

            /// <summary>
            /// XORs data[offset..offset+count] with the AES-CM key stream of the packet index.
            /// </summary>
            public void Transform(Aes key, byte[] salt, uint ssrc, ulong index, byte[] data, int offset, int count)
            {
                // The counter block is the 14-byte salt, with the SSRC XORed into bytes 4 to 7 and
                // the 48-bit index into bytes 8 to 13. Bytes 14 and 15 start at zero.
                byte[] iv = new byte[16];
                salt.CopyTo(iv, 0);
                iv[4] ^= (byte)(ssrc >> 24);
                iv[5] ^= (byte)(ssrc >> 16);
                iv[6] ^= (byte)(ssrc >> 8);
                iv[7] ^= (byte)ssrc;
                for (int i = 0; i < 6; i++)
                {
                    // Shifts of 40, 32, 24, 16, 8 and 0 put the index in big-endian order.
                    iv[8 + i] ^= (byte)(index >> (40 - 8 * i));
                }
                byte[] stream = KeyStream(key, iv, count);
                for (int i = 0; i < count; i++)
                {
                    data[offset + i] ^= stream[i];
                }
            }

            /// <summary>
            /// The first 'length' bytes of the HMAC-SHA1 of the data (and the ROC for SRTP).
            /// </summary>
            public byte[] Tag(byte[] key, ReadOnlySpan<byte> data, uint? roc, int length)
            {
                // Appends the counter for SRTP only; SRTCP passes null.
                byte[] input = new byte[data.Length + (roc.HasValue ? 4 : 0)];
                data.CopyTo(input);
                if (roc.HasValue)
                {
                    BinaryPrimitives.WriteUInt32BigEndian(input.AsSpan(data.Length), roc.Value);
                }
                return HMACSHA1.HashData(key, input).AsSpan(0, length).ToArray();
            }

            private static byte[] KeyStream(Aes key, byte[] iv, int length)
            {
                // Rounds up to whole AES blocks: 20 bytes need 32, which is two blocks, and the
                // result is trimmed back to 20.
                byte[] stream = new byte[(length + 15) / 16 * 16];
                byte[] counter = (byte[])iv.Clone();
                for (int block = 0; block < stream.Length / 16; block++)
                {
                    // Byte 15 gets iv[15] plus the block number, and byte 14 gets iv[14] plus the
                    // block number's high byte. For block 1, byte 15 rises by 1.
                    counter[14] = (byte)(iv[14] + (block >> 8));
                    counter[15] = (byte)(iv[15] + block);
                    key.EncryptEcb(counter, PaddingMode.None).CopyTo(stream, block * 16);
                }
                return stream.AsSpan(0, length).ToArray();
            }
        }
    }
}
