using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The common part of the video packetizers: a frame is sent as payloads of at most
    /// <see cref="MaxPayloadSize"/> bytes sharing its timestamp, the last one marked; received
    /// payloads are joined into the frame, which is handed on at the marked packet (or when the
    /// timestamp moves on without one).
    /// </summary>
    public abstract class VideoPacketProvider : IRTPPacketProvider
    {
        private readonly MemoryStream _frame = new MemoryStream();
        private uint _frameTimestamp;
        private int _framePayloadType;

        /// <summary>The largest RTP payload sent.</summary>
        public const int MaxPayloadSize = 1400;

        /// <summary>How the frames travel.</summary>
        protected abstract MediaPacketType PacketType { get; }

        /// <summary>
        /// The RTP payloads of one frame.
        /// </summary>
        protected abstract List<byte[]> Packetize(byte[] frame);

        /// <summary>
        /// Adds the media bytes of a received payload to the frame being built.
        /// </summary>
        protected abstract void Depacketize(byte[] payload, MemoryStream frame);

        /// <inheritdoc/>
        public List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber)
        {
            List<RTPPacket> result = new List<RTPPacket>();
            List<byte[]> payloads = Packetize(mediaPacket.Payload);
            for (int i = 0; i < payloads.Count; i++)
            {
                RTPPacket packet = new RTPPacket();
                packet.SetPayload(payloads[i], payloads[i].Length);
                packet.PayloadType = mediaPacket.PayloadType;
                packet.SequenceNumber = ++sequenceNumber;
                packet.Marker = i == payloads.Count - 1 ? 1u : 0u;
                packet.Timestamp = mediaPacket.TimeStamp;
                packet.SSRCIdentifier = selfSSRC;
                result.Add(packet);
            }
            return result;
        }

        /// <inheritdoc/>
        public MediaPacket CreateMediaPacket(RTPPacket rtpPacket)
        {
            MediaPacket result = null;
            if (_frame.Length > 0 && rtpPacket.Timestamp != _frameTimestamp)
            {
                result = TakeFrame();
            }
            _frameTimestamp = rtpPacket.Timestamp;
            _framePayloadType = rtpPacket.PayloadType;
            if (rtpPacket.PayloadLength > 0)
            {
                Depacketize(rtpPacket.Payload, _frame);
            }
            if (rtpPacket.Marker == 1 && result == null && _frame.Length > 0)
            {
                result = TakeFrame();
            }
            return result;
        }

        private MediaPacket TakeFrame()
        {
            MediaPacket packet = new MediaPacket(PacketType, _frame.ToArray(), _framePayloadType, _frameTimestamp);
            _frame.SetLength(0);
            return packet;
        }

        /// <inheritdoc/>
        public void SetChannelStrategy(ChannelMediaStrategy strategy)
        {
        }

        /// <summary>
        /// Cuts data from offset on into pieces of at most size bytes.
        /// </summary>
        protected static List<byte[]> Cut(byte[] data, int offset, int size)
        {
            List<byte[]> pieces = new List<byte[]>();
            for (int start = offset; start < data.Length; start += size)
            {
                pieces.Add(data.AsSpan(start, Math.Min(size, data.Length - start)).ToArray());
            }
            return pieces;
        }
    }

    /// <summary>
    /// H.264 over RTP (RFC 6184, non-interleaved mode): an Annex B access unit is split at its
    /// start codes; NAL units that fit go as single NAL unit packets, bigger ones as FU-A
    /// fragments. Received single NAL units, STAP-A and FU-A are joined back into an Annex B
    /// access unit.
    /// </summary>
    public class H264PacketProvider : VideoPacketProvider
    {
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        /// <inheritdoc/>
        protected override MediaPacketType PacketType => MediaPacketType.H264;

        /// <inheritdoc/>
        protected override List<byte[]> Packetize(byte[] frame)
        {
            List<byte[]> payloads = new List<byte[]>();
            foreach (byte[] nal in SplitNalUnits(frame))
            {
                if (nal.Length <= MaxPayloadSize)
                {
                    payloads.Add(nal);
                    continue;
                }
                List<byte[]> pieces = Cut(nal, 1, MaxPayloadSize - 2);
                for (int i = 0; i < pieces.Count; i++)
                {
                    byte[] fu = new byte[pieces[i].Length + 2];
                    fu[0] = (byte)((nal[0] & 0xE0) | 28);
                    fu[1] = (byte)((i == 0 ? 0x80 : 0) | (i == pieces.Count - 1 ? 0x40 : 0) | (nal[0] & 0x1F));
                    pieces[i].CopyTo(fu, 2);
                    payloads.Add(fu);
                }
            }
            return payloads;
        }

        /// <inheritdoc/>
        protected override void Depacketize(byte[] payload, MemoryStream frame)
        {
            int type = payload[0] & 0x1F;
            if (type == 24)
            {
                for (int i = 1; i + 2 <= payload.Length;)
                {
                    int size = (payload[i] << 8) | payload[i + 1];
                    i += 2;
                    if (size == 0 || i + size > payload.Length)
                    {
                        break;
                    }
                    frame.Write(StartCode, 0, StartCode.Length);
                    frame.Write(payload, i, size);
                    i += size;
                }
            }
            else if (type == 28 && payload.Length > 2)
            {
                if ((payload[1] & 0x80) != 0)
                {
                    frame.Write(StartCode, 0, StartCode.Length);
                    frame.WriteByte((byte)((payload[0] & 0xE0) | (payload[1] & 0x1F)));
                }
                frame.Write(payload, 2, payload.Length - 2);
            }
            else if (type >= 1 && type <= 23)
            {
                frame.Write(StartCode, 0, StartCode.Length);
                frame.Write(payload, 0, payload.Length);
            }
        }

        /// <summary>
        /// The NAL units of an Annex B byte stream (the whole data when it has no start code).
        /// </summary>
        public static List<byte[]> SplitNalUnits(byte[] data)
        {
            List<byte[]> units = new List<byte[]>();
            int start = -1;
            int i = 0;
            while (i + 2 < data.Length)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                {
                    if (start >= 0)
                    {
                        AddUnit(data, start, i, units);
                    }
                    i += 3;
                    start = i;
                }
                else
                {
                    i++;
                }
            }
            if (start < 0)
            {
                if (data.Length > 0)
                {
                    units.Add(data);
                }
                return units;
            }
            AddUnit(data, start, data.Length, units);
            return units;
        }

        private static void AddUnit(byte[] data, int start, int end, List<byte[]> units)
        {
            while (end > start && data[end - 1] == 0)
            {
                end--;
            }
            if (end > start)
            {
                units.Add(data.AsSpan(start, end - start).ToArray());
            }
        }
    }

    /// <summary>
    /// H.263 over RTP (RFC 2190): the frame is cut into mode A packets, each with the 4-byte
    /// header carrying the source format and picture type of the picture header. Received mode
    /// A, B and C packets are joined back, merging the bits of pieces that split a byte.
    /// </summary>
    public class H263PacketProvider : VideoPacketProvider
    {
        private int _lastEbit;

        /// <inheritdoc/>
        protected override MediaPacketType PacketType => MediaPacketType.H263;

        /// <inheritdoc/>
        protected override List<byte[]> Packetize(byte[] frame)
        {
            // Picture header: PSC (22 bits), TR (8), then PTYPE, whose bits 6-8 hold the source
            // format and bit 9 the picture coding type (1: inter).
            int sourceFormat = frame.Length > 4 ? (frame[4] >> 2) & 0x07 : 0;
            int inter = frame.Length > 4 ? (frame[4] >> 1) & 0x01 : 0;
            List<byte[]> payloads = new List<byte[]>();
            foreach (byte[] piece in Cut(frame, 0, MaxPayloadSize - 4))
            {
                byte[] payload = new byte[piece.Length + 4];
                payload[1] = (byte)((sourceFormat << 5) | (inter << 4));
                piece.CopyTo(payload, 4);
                payloads.Add(payload);
            }
            return payloads;
        }

        /// <inheritdoc/>
        protected override void Depacketize(byte[] payload, MemoryStream frame)
        {
            bool f = (payload[0] & 0x80) != 0;
            bool p = (payload[0] & 0x40) != 0;
            int headerLength = !f ? 4 : (!p ? 8 : 12);
            int sbit = (payload[0] >> 3) & 0x07;
            if (payload.Length <= headerLength)
            {
                return;
            }
            int start = headerLength;
            if (sbit != 0 && frame.Length > 0 && _lastEbit + sbit == 8)
            {
                frame.Position = frame.Length - 1;
                int merged = (frame.ReadByte() & (0xFF << _lastEbit)) | (payload[start] & (0xFF >> sbit));
                frame.Position = frame.Length - 1;
                frame.WriteByte((byte)merged);
                start++;
            }
            frame.Write(payload, start, payload.Length - start);
            _lastEbit = payload[0] & 0x07;
        }
    }

    /// <summary>
    /// H.263+ over RTP (RFC 4629): each packet has the 2-byte payload header; a packet that
    /// starts with a picture or GOB start code leaves out its two zero bytes and sets P. Received
    /// packets skip the VRC and extra picture header and get the zero bytes back.
    /// </summary>
    public class H263PlusPacketProvider : VideoPacketProvider
    {
        /// <inheritdoc/>
        protected override MediaPacketType PacketType => MediaPacketType.H263Plus;

        /// <inheritdoc/>
        protected override List<byte[]> Packetize(byte[] frame)
        {
            bool startCode = frame.Length > 2 && frame[0] == 0 && frame[1] == 0;
            List<byte[]> payloads = new List<byte[]>();
            List<byte[]> pieces = Cut(frame, startCode ? 2 : 0, MaxPayloadSize - 2);
            for (int i = 0; i < pieces.Count; i++)
            {
                byte[] payload = new byte[pieces[i].Length + 2];
                payload[0] = (byte)(i == 0 && startCode ? 0x04 : 0);
                pieces[i].CopyTo(payload, 2);
                payloads.Add(payload);
            }
            return payloads;
        }

        /// <inheritdoc/>
        protected override void Depacketize(byte[] payload, MemoryStream frame)
        {
            bool p = (payload[0] & 0x04) != 0;
            bool v = (payload[0] & 0x02) != 0;
            int plen = ((payload[0] & 0x01) << 5) | (payload[1] >> 3);
            int start = 2 + (v ? 1 : 0) + plen;
            if (start > payload.Length)
            {
                return;
            }
            if (p)
            {
                frame.WriteByte(0);
                frame.WriteByte(0);
            }
            frame.Write(payload, start, payload.Length - start);
        }
    }
}
