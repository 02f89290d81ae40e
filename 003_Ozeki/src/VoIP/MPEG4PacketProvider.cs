/*
 * Rebuilds MPEG-4 video frames from incoming RTP packets. Payloads that share an RTP timestamp are
 * appended to one memory buffer. When a packet with a new timestamp arrives, the buffered bytes
 * come out as one MediaPacket stamped with the previous timestamp. Before the first frame, a
 * configuration header is read once from the channel strategy by payload type, so
 * SetChannelStrategy must come before the first CreateMediaPacket. The sending direction builds
 * nothing and returns null.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki.VoIP
{
    public class MPEG4PacketProvider : IRTPPacketProvider
    {
        private uint lastInTs;
        private readonly MemoryStream frameBuffer;
        private readonly ILog logger;
        private ChannelMediaStrategy _strategy;
        private byte[] header;
        private bool readOnce;

        public MPEG4PacketProvider()
        {
            logger = LogManager.GetLogger("RTP.PacketProviders.MPEG4");
            frameBuffer = new MemoryStream();
        }

        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timestamp,
            ushort sequenceNumber)
        {
            return null;
        }

        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            try
            {
                MediaPacket result = null;
                // The lookup runs at most once: if the strategy gives null, this call returns null
                // and later calls only buffer payloads, with no header.
                if (header == null && !readOnce)
                {
                    header = (byte[])_strategy.GetParameter(rtpPacket.PayloadType);
                    readOnce = true;
                    if (header == null)
                        return null;

                    frameBuffer.Write(header, 0, header.Length);
                    lastInTs = rtpPacket.Timestamp;
                }

                // Packets at timestamps 1000, 1000, 4000: the third call returns the header plus
                // both 1000 payloads, then starts a new frame with the 4000 payload. Only bytes up
                // to Position are copied, so tail bytes left from a longer earlier frame are never
                // emitted.
                if (lastInTs != rtpPacket.Timestamp && frameBuffer.Position != 0)
                {
                    var dataOut = new byte[frameBuffer.Position];
                    frameBuffer.Position = 0;
                    frameBuffer.Read(dataOut, 0, dataOut.Length);
                    result = new MediaPacket(MediaPacketType.MPEG4, dataOut, rtpPacket.PayloadType, lastInTs);
                    frameBuffer.Position = 0;
                }

                frameBuffer.Write(rtpPacket.Payload, 0, (int)rtpPacket.PayloadLength);
                lastInTs = rtpPacket.Timestamp;
                return result;
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(logger, 20506, ex.Message);
                return null;
            }
        }

        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
            _strategy = strategy;
        }
    }
}
