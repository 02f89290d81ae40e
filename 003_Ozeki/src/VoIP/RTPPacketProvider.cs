/*
 * Default one-to-one mapping between media packets and RTP packets. Each media packet becomes one
 * RTP packet carrying the media timestamp and the next sequence number, and each received RTP
 * packet becomes one MediaPacket of type RTP.
 */
using Ozeki.Media;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class RTPPacketProvider : IRTPPacketProvider
    {
        private bool _firstPacket;

        public RTPPacketProvider()
        {
            _firstPacket = true;
        }

        public virtual List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp,
            ushort sequenceNumber)
        {
            var result = new List<RTPPacket>();
            var bytes = mediaPacket.Payload;
            int payloadType = mediaPacket.PayloadType;
            uint marker = 0;
            // Only the first packet this instance builds carries the marker bit.
            if (_firstPacket)
            {
                marker = 1;
                _firstPacket = false;
            }

            var rtpPacket = new RTPPacket();
            rtpPacket.SetPayload(bytes, bytes.Length);
            rtpPacket.PayloadType = payloadType;
            // One more than the passed value; 65535 wraps to 0.
            rtpPacket.SequenceNumber = ++sequenceNumber;
            rtpPacket.Marker = marker;
            rtpPacket.Timestamp = mediaPacket.TimeStamp;
            rtpPacket.SSRCIdentifier = selfSSRC;
            result.Add(rtpPacket);
            return result;
        }

        public virtual MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            return new MediaPacket(MediaPacketType.RTP, rtpPacket.Payload, rtpPacket.PayloadType, rtpPacket.Timestamp);
        }

        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
        }
    }
}
