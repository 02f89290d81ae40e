/*
 * Implements the crypto interface as a pass-through: Encrypt and Decrypt return every RTP and RTCP
 * packet unchanged.
 */
using Ozeki.Media;

namespace Ozeki.VoIP {
    internal class RTPCrypto : IRTPCrypto {
        public RTPPacketRaw Encrypt(RTPPacketRaw packet) => packet;
        public RTPPacketRaw Decrypt(RTPPacketRaw packet) => packet;

        public RTCPPacketRaw Encrypt(RTCPPacketRaw packet) => packet;
        public RTCPPacketRaw Decrypt(RTCPPacketRaw packet) => packet;
    } // internal class RTPCrypto : IRTPCrypto (ends)
}
