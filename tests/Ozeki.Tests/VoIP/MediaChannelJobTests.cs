using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.Tests.Camera;
using Ozeki.Tests.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The RTP media job: two audio channels on 127.0.0.1 exchange G.711 audio, RFC 4733
    /// telephone events and RTCP reports; then the rules of the RTP packets and packetizers.
    /// </summary>
    public class MediaChannelJobTests
    {
        /// <summary>
        /// This is the payload type for telephone events in each channel's codec table, and the
        /// audio test uses it to separate event data from audio.
        /// </summary>
        private const int TelephoneEvent = 101;

        private static MediaChannelFactory CreateFactory()
        {
            var container = new DependencyContainer();
            container.AddDependency<ITransportFactoryContainer>(() => new TransportFactoryContainer(), true);
            container.AddDependency(() => new NatTransportContainer(container), true);
            int min = Loopback.RangeStart();
            // The manager is not kept. Only its construction with the range is needed here, and
            // the range is min to min + 39, forty ports in all.
            new TransportFactoryManager(container, min, min + 39);
            return new MediaChannelFactory(container.Resolve<ITransportFactoryContainer>(), null);
        }

        private static MediaChannel CreatePcmuChannel(MediaChannelFactory factory)
        {
            // A port of -1 and a multiplexed RTCP carry RTP and RTCP on one local port, the one
            // that LocalPort reports.
            MediaChannel channel = factory.CreateMediaChannel("127.0.0.1", MediaType.Audio, -1, new RtcpInfo { IsMultiplexed = true });
            // The same table serves for both the local and the remote codecs, so either channel
            // decodes what the other sends.
            var codecs = new Dictionary<int, ICodec> { { 0, new CodecG711uLaw() }, { TelephoneEvent, new DTMFEventCodec() } };
            channel.SetMediaStrategy(new ChannelMediaStrategy(channel.ChannelID, MediaType.Audio, codecs, codecs, new Dictionary<int, object>()));
            channel.SetDefaultPayloadTypes(new List<CodecPayloadType> { CodecPayloadType.G711U, CodecPayloadType.telephone_event });
            return channel;
        }

        [Fact]
        public void AudioChannels_ExchangePcmuAudio_TelephoneEvents_AndRtcpReports_UntilClosed()
        {
            MediaChannelFactory factory = CreateFactory();
            MediaChannel alice = CreatePcmuChannel(factory);
            MediaChannel bob = CreatePcmuChannel(factory);
            var audio = new BlockingCollection<byte[]>();
            var events = new BlockingCollection<byte[]>();
            bob.MediaDataReceived += (s, e) => (e.PayloadType == TelephoneEvent ? events : audio).Add(e.MediaData.Data);
            var reportsAtAlice = new BlockingCollection<RTCPPacketCompound>();
            var reportsAtBob = new BlockingCollection<RTCPPacketCompound>();
            alice.TransportLayer.ControlPacketReceived += (s, e) => reportsAtAlice.Add(RTCPPacketCompound.Parse(e.RTCPPacket.Bytes));
            bob.TransportLayer.ControlPacketReceived += (s, e) => reportsAtBob.Add(RTCPPacketCompound.Parse(e.RTCPPacket.Bytes));
            // Each channel sends to the other's local port, so audio, events and RTCP flow both
            // ways.
            alice.ConnectToRemoteHost("127.0.0.1", bob.LocalPort, null);
            bob.ConnectToRemoteHost("127.0.0.1", alice.LocalPort, null);

            // 100 ms of a tone goes in at once and comes out as five 20 ms PCMU frames, decoded.
            byte[] tone = Samples.Tone(8000, 440, 0.1);
            alice.SendMediaData(new AudioData(new AudioFormat(), tone));
            var pcmu = new CodecG711uLaw();
            // The expected data is the tone passed through a PCMU encode and decode, because µ-law
            // loses precision and the received audio cannot equal the raw tone.
            byte[] expected = pcmu.Decode(pcmu.Encode(tone));
            var received = new List<byte>();
            while (received.Count < expected.Length)
            {
                Assert.True(audio.TryTake(out byte[] frame, 5000), "Audio did not arrive.");
                // A frame of 320 bytes is 160 samples of 16 bits, which is 20 ms at 8000 Hz. The
                // 100 ms tone has 800 samples, so it arrives as five frames.
                Assert.Equal(320, frame.Length);
                received.AddRange(frame);
            }
            Assert.Equal(expected, received.ToArray());

            // Key 5 pressed and released: the event packets arrive with the key.
            alice.SendRTPEvent(TelephoneEvent, new AudioData(new AudioFormat(), new byte[] { (byte)DtmfNamedEvents.Dtmf5, 0x0A, 0x00, 0xA0 }, 200));
            alice.SendRTPEvent(TelephoneEvent, new AudioData(new AudioFormat(), new byte[] { (byte)DtmfNamedEvents.Dtmf5, 0x8A, 0x03, 0x20 }, 200));
            Assert.True(events.TryTake(out byte[] pressed, 5000));
            Assert.True(events.TryTake(out byte[] released, 5000));
            Assert.Equal(DtmfNamedEvents.Dtmf5, (DtmfNamedEvents)pressed[0]);
            Assert.Equal(0x8A, released[1]);

            // Each side reports at once when its RTCP starts; the reports come from the other's SSRC.
            Assert.True(reportsAtAlice.TryTake(out RTCPPacketCompound fromBob, 5000));
            Assert.True(reportsAtBob.TryTake(out RTCPPacketCompound fromAlice, 5000));
            // The first packet of each compound carries the sender's SSRC, and that SSRC equals
            // the sending channel's ChannelID.
            Assert.Equal((uint)bob.ChannelID, fromBob.Packets[0].GetSsrc());
            Assert.Equal((uint)alice.ChannelID, fromAlice.Packets[0].GetSsrc());
            Assert.Equal(RTCPPacketType.SDES, fromAlice.Packets[1].PacketType);

            int port = alice.LocalPort;
            // After Close the tone sent again reaches nothing, and the channel's port is free once
            // more.
            alice.Close();
            alice.SendMediaData(new AudioData(new AudioFormat(), tone));
            Assert.False(audio.TryTake(out _, 300));
            Assert.True(Loopback.UdpPortFree(port));
            bob.Close();
        }

        [Fact]
        public void RtcpReports_GoOnWithNothingReceived_OncePerTickAfterReconnecting()
        {
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
            MediaChannel channel = CreatePcmuChannel(CreateFactory());
            // Since the peer never sends RTP, each report is a receiver report (RR).
            channel.ConnectToRemoteHost("127.0.0.1", peerPort, null);
            // A second connect, as a re-INVITE does, must not add a second report sender.
            channel.ConnectToRemoteHost("127.0.0.1", peerPort, null);

            // The report at the start, then the first tick's (1 to 3 s later), though the peer
            // never sent anything.
            peer.Client.ReceiveTimeout = 4000;
            IPEndPoint from = null;
            byte[] first = peer.Receive(ref from);
            byte[] second = peer.Receive(ref from);
            Assert.Equal(RTCPPacketType.RR, RTCPPacketCompound.Parse(first).Packets[0].PacketType);
            Assert.Equal(RTCPPacketType.RR, RTCPPacketCompound.Parse(second).Packets[0].PacketType);
            // A 300 ms wait with no third packet shows that the second connect did not start
            // another report sender.
            peer.Client.ReceiveTimeout = 300;
            Assert.Throws<SocketException>(() => peer.Receive(ref from));
            channel.Close();
        }

        [Fact]
        public void RtcpReport_CountsTheSequenceWrapOnce_WhenAPacketFromBeforeItComesLate()
        {
            // Reports are caught through ReportReadyToSend, and Start produces one at once, so
            // each assertion reads the report made by the Start just before it.
            var rtcp = new RTCPManager(1, 2);
            RTCPReceptionReport report = null;
            rtcp.ReportReadyToSend += r => report = ((RTCPPacketRR)((RTCPPacketCompound)r).Packets[0]).ReportBlocks[0];
            void Receive(params ushort[] seqs)
            {
                // Each packet is a minimal 12-byte header plus one payload byte. The sequence
                // number is written big-endian into bytes 2 and 3.
                foreach (ushort seq in seqs)
                    rtcp.HandleRtpPacketReceived(new RTPPacketRaw(new byte[] { 0x80, 0, (byte)(seq >> 8), (byte)seq, 0, 0, 0, 0, 0, 0, 0, 2, 42 }));
            }

            // 65534 comes after the wrap: the highest is 2 in the second cycle, nothing lost.
            Receive(65533, 65535, 0, 1, 65534, 2);
            rtcp.Start();
            // The stream 65533, 65535, 0, 1, 65534, 2 crosses the wrap once. The late 65534 must
            // not add a second cycle, so the highest is 65536 + 2. From 65533 to 65538, six
            // packets were expected and six arrived, so none are lost.
            Assert.Equal((65536u + 2, 0u), (report.ExtendedHighestSeq, report.CumulativeLost));

            // A jump of the stream is taken once the next packet follows it.
            Receive(40000, 40001);
            // Stop and Start give a fresh report after the jump to 40000 and 40001.
            rtcp.Stop();
            rtcp.Start();
            Assert.Equal(65536u + 40001, report.ExtendedHighestSeq);
            rtcp.Stop();
        }

        [Fact]
        public void Channel_TurnsToAPeerSendingFromAnotherPort_KeepingItsPacketsInOrder()
        {
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            MediaChannel channel = CreatePcmuChannel(CreateFactory());
            var frames = new BlockingCollection<byte>();
            // Each decoded frame is reduced to 1 if any sample is nonzero and to 0 otherwise, so
            // the sequence of loud and silent frames shows the arrival order.
            channel.MediaDataReceived += (s, e) => frames.Add(e.MediaData.Data.Any(b => b != 0) ? (byte)1 : (byte)0);
            // Connected to a port the peer does not send from: the first packet turns the channel
            // to the peer's source (symmetric RTP), and no packet is lost or overtaken on the way.
            channel.ConnectToRemoteHost("127.0.0.1", Loopback.FreePort(), null);
            var target = new IPEndPoint(IPAddress.Loopback, channel.LocalPort);
            var pcmu = new CodecG711uLaw();
            byte[] silence = pcmu.Encode(new byte[320]);
            byte[] loud = pcmu.Encode(Samples.Tone(8000, 440, 0.02));
            var sent = new List<byte>();
            for (int i = 0; i < 12; i++)
            {
                // Every third packet (0, 3, 6, 9) is loud, and each carries 160 samples, so the
                // timestamp steps by 160. The first six packets go back to back and the rest are
                // 20 ms apart, which tests ordering both during the port switch and afterwards.
                bool isLoud = i % 3 == 0;
                var packet = new RTPPacket { PayloadType = 0, SequenceNumber = (ushort)(100 + i), Timestamp = (uint)(160 * i), SSRCIdentifier = 77 };
                packet.SetPayload(isLoud ? loud : silence, 160);
                peer.Send(packet.Bytes, target);
                sent.Add(isLoud ? (byte)1 : (byte)0);
                if (i >= 5)
                {
                    Thread.Sleep(20);
                }
            }
            var received = new List<byte>();
            while (received.Count < sent.Count && frames.TryTake(out byte frame, 3000))
            {
                received.Add(frame);
            }
            Assert.Equal(sent, received);
            // RemotePort now names the peer's real source port, not the port given to
            // ConnectToRemoteHost.
            Assert.Equal(((IPEndPoint)peer.Client.LocalEndPoint).Port, channel.RemotePort);
            channel.Close();
        }

        [Fact]
        public void RtpHeader_WritesAndReadsFields_CsrcExtensionAndPadding()
        {
            var packet = new RTPPacket { Marker = 1, PayloadType = 101, SequenceNumber = 0xFFFF, Timestamp = 0x89ABCDEF, SSRCIdentifier = 0x01020304 };
            packet.CSRCList.Add(0x0A0B0C0D);
            // The second argument of SetPayload limits the payload to its first three bytes.
            packet.SetPayload(new byte[] { 1, 2, 3, 4, 5 }, 3);
            byte[] bytes = packet.Bytes;
            // The expected bytes give the header fields in RTP order: flags, marker and payload
            // type, sequence, timestamp, SSRC, the one CSRC, and then the payload.
            Assert.Equal(new byte[] { 0x81, 0x80 | 101, 0xFF, 0xFF, 0x89, 0xAB, 0xCD, 0xEF, 1, 2, 3, 4, 0x0A, 0x0B, 0x0C, 0x0D, 1, 2, 3 }, bytes);

            RTPPacket read = RTPPacket.Decode(bytes);
            Assert.False(read.ErrorPacket);
            Assert.Equal((1u, 101, (ushort)0xFFFF, 0x89ABCDEFu, 0x01020304u), (read.Marker, read.PayloadType, read.SequenceNumber, read.Timestamp, read.SSRCIdentifier));
            Assert.Equal(new uint[] { 0x0A0B0C0D }, read.CSRCList);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Payload);

            // Padding (P bit, last byte counts it) and a one-word header extension (X bit) are
            // left out of the payload, also by the raw packet the RTCP statistics read.
            byte[] padded = { 0xB0, 0, 0, 7, 0, 0, 0, 9, 0, 0, 0, 1, 0xBE, 0xDE, 0, 1, 0xAA, 0xAA, 0xAA, 0xAA, 42, 43, 0, 0, 3 };
            // Both the full decoder and the raw packet skip the extension and drop the padding, so
            // only 42 and 43 remain as payload.
            Assert.Equal(new byte[] { 42, 43 }, RTPPacket.Decode(padded).Payload);
            Assert.Equal(new byte[] { 42, 43 }, new RTPPacketRaw(padded).Payload);
            Assert.Equal((ushort)7, new RTPPacketRaw(padded).SequenceNumber);

            // Each of these malformed inputs comes back as a packet with ErrorPacket set, and
            // Decode does not throw.
            Assert.True(RTPPacket.Decode(new byte[] { 0x40, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 }).ErrorPacket);
            Assert.True(RTPPacket.Decode(new byte[] { 0x80, 0, 0, 1, 0, 0, 0 }).ErrorPacket);
            Assert.True(RTPPacket.Decode(new byte[] { 0xA0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0 }).ErrorPacket);
            Assert.True(RTPPacket.Decode(new byte[] { 0x82, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3, 4 }).ErrorPacket);
        }

        [Fact]
        public void Packetizers_MarkFrames_AndCountSequenceNumbersAcrossTheWrap()
        {
            // The plain provider marks only the first packet it sends.
            var plain = new RTPPacketProvider();
            var media = new MediaPacket(MediaPacketType.RTP, new byte[160], 0, 1000);
            // The last argument is the previous sequence number, and the packet takes the next
            // one, so 65535 wraps to 0. The timestamp comes from the media packet.
            RTPPacket firstAudio = plain.CreateRTPPackets(media, 7, 0, 65535).Single();
            RTPPacket nextAudio = plain.CreateRTPPackets(media, 7, 0, 0).Single();
            Assert.Equal((1u, (ushort)0, 1000u), (firstAudio.Marker, firstAudio.SequenceNumber, firstAudio.Timestamp));
            Assert.Equal(0u, nextAudio.Marker);

            // H.264: a 3000-byte NAL unit goes as FU-A fragments, a small one whole; the last
            // packet of the access unit is marked; joined back it is the same Annex B stream.
            byte[] idr = new byte[3000];
            new Random(1).NextBytes(idr);
            idr[0] = 0x65;
            // The access unit is in Annex B form: a start code with a four-byte 0x67 NAL unit,
            // then a start code with the 3000-byte NAL unit of type 5.
            byte[] accessUnit = new byte[] { 0, 0, 0, 1, 0x67, 1, 2, 3, 0, 0, 0, 1 }.Concat(idr).ToArray();
            var h264 = new H264PacketProvider();
            List<RTPPacket> packets = h264.CreateRTPPackets(new MediaPacket(MediaPacketType.H264, accessUnit, 96, 9000), 7, 0, 65534);
            // Starting after 65534, the four packets are numbered 65535, 0, 1 and 2, so numbering
            // continues through the wrap. The small NAL unit goes whole, and the large one is
            // split into three fragments.
            Assert.Equal(new ushort[] { 65535, 0, 1, 2 }, packets.Select(p => p.SequenceNumber));
            Assert.Equal(new uint[] { 0, 0, 0, 1 }, packets.Select(p => p.Marker));
            Assert.Equal(0x67, packets[0].Payload[0]);
            // The FU-A indicator is type 28 with the 0x60 priority bits of the 0x65 NAL header.
            // The fragment header 0x85 is the start bit plus type 5, and the last fragment's 0x45
            // is the end bit plus type 5.
            Assert.Equal((28 | 0x60, 0x85), (packets[1].Payload[0], packets[1].Payload[1]));
            Assert.Equal(0x45, packets[3].Payload[1]);
            Assert.All(packets, p => Assert.True(p.PayloadLength <= VideoPacketProvider.MaxPayloadSize));

            var receiver = new H264PacketProvider();
            MediaPacket[] frames = packets.Select(p => receiver.CreateMediaPacket(RTPPacket.Decode(p.Bytes))).ToArray();
            // The receiver returns null until the marked last packet arrives, and then it returns
            // the whole access unit with the RTP timestamp 9000.
            Assert.Equal(3, frames.Count(f => f == null));
            Assert.Equal(accessUnit, frames[3].Payload);
            Assert.Equal(9000u, frames[3].TimeStamp);

            // A telephone event's packets keep the timestamp of its first packet, which alone is
            // marked.
            var events = new RTPEventPacketProvider();
            RTPPacket start = events.CreateRTPPackets(new MediaPacket(MediaPacketType.RTP_EVENT, new byte[] { 1, 10, 0, 160 }, 101, 800), 7, 0, 9).Single();
            // The end packet carries media timestamp 960, but it is sent with the 800 of the
            // event's first packet, and only that first packet has the marker.
            RTPPacket end = events.CreateRTPPackets(new MediaPacket(MediaPacketType.RTP_EVENT, new byte[] { 1, 0x8A, 1, 64 }, 101, 960), 7, 0, 10).Single();
            Assert.Equal((1u, 800u), (start.Marker, start.Timestamp));
            Assert.Equal((0u, 800u), (end.Marker, end.Timestamp));
        }

        [Fact]
        public void Strategy_PicksPacketTypeByCodec_AndTimeMapperCountsAcrossTimestampWrap()
        {
            var codecs = new Dictionary<int, ICodec> { { 0, new CodecG711uLaw() }, { 101, new DTMFEventCodec() } };
            // The local table has 0 and 101, and the remote table has only 8.
            var strategy = new ChannelMediaStrategy(1, MediaType.Audio, codecs, new Dictionary<int, ICodec> { { 8, new CodecG711ALaw() } }, null);
            // The packet type follows the codec: DTMFEventCodec gives RTP_EVENT, and G.711 gives
            // plain RTP.
            Assert.Equal(MediaPacketType.RTP_EVENT, strategy.CreateLocalMediaPacketType(101));
            Assert.Equal(MediaPacketType.RTP, strategy.CreateLocalMediaPacketType(0));
            // Payload type 8 is only in the remote table, so there is no local codec for it, and
            // the single codec description is the remote PCMA.
            Assert.Null(strategy.GetLocalCodec(8));
            Assert.Equal("PCMA", strategy.GetCodecDescriptions().Single().EncodingName);

            var mapper = new TimeMapper(8000);
            // The external clock wraps from 0xFFFFFF60 to 0x140. That is 160 + 320 = 480 ticks,
            // and at 8000 Hz that is 60 ms, which matches SystemTime.
            Assert.True(mapper.UpdateExternalTime(0xFFFFFF60));
            Assert.True(mapper.UpdateExternalTime(0x00000140));
            Assert.Equal(60u, mapper.SystemTime);
            // A mapper with a clock rate of zero refuses any update.
            Assert.False(new TimeMapper(0).UpdateExternalTime(1));
        }
    }
}
