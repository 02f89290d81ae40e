/*
 * Passes each RTP packet straight to listeners when it is put, with no reordering or buffering, so
 * Reset clears nothing.
 */
using System;
using Ozeki.Media;

namespace Ozeki.VoIP {
    internal class InstantRTPSequencer : IRTPSequencer {
        public event EventHandler<RTPPacketArgs> PacketReceived;
        private void OnPacketReceived(RTPPacketArgs packet) => PacketReceived?.Invoke(this, packet);

        public void Put(RTPPacketArgs packet) => OnPacketReceived(packet);
        public void Reset() { }
    } // internal class InstantRTPSequencer : IRTPSequencer (ends)
}
