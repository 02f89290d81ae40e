using System;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP {
    /// <summary>
    /// RTP and RTCP share one transport. Each datagram is classified by its header; RTP passes
    /// through the sequencer and RTCP is raised directly.
    /// </summary>
    public class RTPTransportLayer : IRTPTransportLayer {
        private readonly ITransport _transport;
        private readonly ITransportFactory _transportFactory;
        private bool _closedFlag;
        private IRTPSequencer _sequencer;

        public int LocalPort => _transport.LocalPort;
        public string LocalAddress => _transport.LocalAddress;
        public int RemotePort => _transport.RemotePort;
        public string RemoteAddress => _transport.RemoteAddress;

        public event EventHandler<RTPPacketArgs> PacketReceived;
        public event EventHandler<RTCPPacketArgs> ControlPacketReceived;

        private void OnPacketReceived(RTPPacketArgs packet) => PacketReceived?.Invoke(this, packet);
        private void OnControlPacketReceived(RTCPPacketArgs packet) => ControlPacketReceived?.Invoke(this, packet);

        public RTPTransportLayer(ITransportFactory transportFactory, ITransport transport) {

            _transport = transport;
            _transport.PacketReceived += TransportPacketReceived;
            _transport.Closed += Transport_Closed;

            _transportFactory = transportFactory;
            // Starts closed, so SendPacket drops packets until Connect succeeds.
            _closedFlag = true;

            _sequencer = new InstantRTPSequencer();
            _sequencer.PacketReceived += Sequencer_PacketReceived;
        } // public RTPTransportLayer(ITransportFactory transportFactory, ITransport transport) (ends)

        public void Close() {
            // Set first so that every later SendPacket returns without sending.
            _closedFlag = true;

            _sequencer.PacketReceived -= Sequencer_PacketReceived;

            _transport.Closed -= Transport_Closed;
            _transport.PacketReceived -= TransportPacketReceived;
            // The transport is handed back to the factory rather than disposed here.
            _transportFactory.Remove(_transport);
        } // public void Close() (ends)


        /// <summary>
        /// A transport closing from its own side runs the same teardown as an explicit Close.
        /// </summary>
        private void Transport_Closed(object sender, EventArgs e) => Close();

        private void TransportPacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> genericEventArgs) {
            OnDataReceived(genericEventArgs.Item.Item1, genericEventArgs.Item.Item2);
        } // private void TransportPacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> genericEventArgs) (ends)


        public void OnDataReceived(IPEndPoint remoteEP, byte[] data) {
            // Both packet kinds arrive on the same port, so the type has to be read from the
            // packet bytes.
            if (isRtcpPacket(data))
                OnDataReceivedRtcp(remoteEP, data);
            else
                OnDataReceivedRtp(remoteEP, data);
        } // public void OnDataReceived(IPEndPoint remoteEP, byte[] data) (ends)


        private void OnDataReceivedRtp(IPEndPoint remoteEP, byte[] data) {
            // Exceptions from packet construction and from every subscriber down the sequencer
            // chain are caught here, so a bad datagram or failing handler drops only that packet.
            try {
                var rtpArgs = new RTPPacketArgs(new RTPPacketRaw(data), remoteEP);
                _sequencer.Put(rtpArgs);
            } catch (Exception) {
            } // try catch (ends)
        } // OnDataReceivedRtp(IPEndPoint remoteEP, byte[] data) (ends)

        private void OnDataReceivedRtcp(IPEndPoint remoteEP, byte[] data) {
            // ControlPacketReceived subscribers run inside this try, so their exceptions are also
            // discarded.
            try {
                var rtcpArgs = new RTCPPacketArgs(new RTCPPacketRaw(data), remoteEP);
                OnControlPacketReceived(rtcpArgs);
            } catch (Exception) {
            } // try catch (ends)
        } // OnDataReceivedRtcp(IPEndPoint remoteEP, byte[] data) (ends)

        private void Sequencer_PacketReceived(object sender, RTPPacketArgs e) => OnPacketReceived(e);


        public bool Connect(string address, int port) {
            // Clears any ordering state left from an earlier peer before connecting.
            _sequencer.Reset();

            bool ret = _transport.Connect(address, port);
            // A failed connect leaves the flag unchanged, so sending stays blocked after
            // construction or Close.
            if (ret)
                _closedFlag = false;
            return ret;
        } // public bool Connect(string address, int port) (ends)

        /// <summary>
        /// Send a UDP packet
        /// </summary>
        /// <param name="rtpPacket">UDP packet data payload to be sent</param>
        public void SendPacket(IPacket rtpPacket) {
            if (_closedFlag)
                return;

            _transport.Send(rtpPacket, null);
        } // public void SendPacket(IPacket rtpPacket) (ends)


        /* INFO: RTP/RTCP MULTIPLEXING */
        private bool isRtcpPacket(byte[] data) {
            // Datagrams shorter than 4 bytes are passed on as RTP.
            if (data.Length < 4) return false;

            // The top two bits hold the version: first byte 0x80 gives 2.
            byte version = (byte)(data[0] >> 6);
            if (version != 2) return false;

            // In RTP this byte is the marker bit plus a 7-bit payload type. A marked RTP packet
            // with payload type 72 to 81 has a value of 200 to 209 and is classified as RTCP.
            byte typeOrPt = data[1];

            // Standard RTCP packet type range is 200–209 (SR, RR, SDES, BYE, APP)
            if (typeOrPt >= 200 && typeOrPt <= 209)
                return true;

            return false;
        } // private bool isRtcpPacket(byte[] data) (ends)

    } // public class RTPTransportLayer : IRTPTransportLayer (ends)
} // namespace Ozeki.VoIP (ends)
