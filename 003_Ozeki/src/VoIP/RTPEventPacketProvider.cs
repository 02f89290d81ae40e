/*
 * Turns telephone-event media packets into RTP packets and back. Sending keeps one timestamp for
 * all packets of an event and sets the marker bit only on an event's first packet. The receiving
 * direction wraps the payload as an RTP_EVENT media packet unchanged.
 */
using Ozeki.Media;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class RTPEventPacketProvider : IRTPPacketProvider
    {
        private bool _signalling;
        private uint _dtmfTimeStamp;

        public RTPEventPacketProvider()
        {
            _dtmfTimeStamp = 0;
        }

        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp,
            ushort sequenceNumber)
        {
            var result = new List<RTPPacket>();
            var bytes = mediaPacket.Payload;
            int payloadType = mediaPacket.PayloadType;
            // The top bit of the second payload byte is the end flag of the event.
            bool EflagRecived = ((bytes[1] >> 7) != 0);
            uint marker = 0;

            // When a new event starts, its media timestamp is fixed here, and every later packet
            // of the event reuses it.
            if (!_signalling && !EflagRecived)
            {
                marker = 1;
                _dtmfTimeStamp = mediaPacket.TimeStamp;
                _signalling = true;
            }

            // After the end packet the next non-end packet starts a new event.
            if (EflagRecived)
            {
                _signalling = false;
            }

            var rtpPacket = new RTPPacket();
            rtpPacket.SetPayload(bytes, bytes.Length);
            rtpPacket.PayloadType = payloadType;
            // The packet takes one more than the given number; the caller's value is unchanged and
            // 65535 wraps to 0.
            rtpPacket.SequenceNumber = ++sequenceNumber;
            rtpPacket.Marker = marker;
            rtpPacket.Timestamp = _dtmfTimeStamp;
            rtpPacket.SSRCIdentifier = selfSSRC;
            result.Add(rtpPacket);
            return result;
        }

        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            return new MediaPacket(MediaPacketType.RTP_EVENT, rtpPacket.Payload, rtpPacket.PayloadType,
                rtpPacket.Timestamp);
        }

        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
        }
    }
}
