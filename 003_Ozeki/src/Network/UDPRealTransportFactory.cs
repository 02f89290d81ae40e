/*
 * Creates transports that each own a fresh socket, reusing the base factory's local address and
 * port range, and closes them on removal.
 */
using System.Net.Sockets;

namespace Ozeki.Network
{
    public class UDPRealTransportFactory : UDPProxyTransportFactory
    {
        public UDPRealTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum) :
            base(localAddress, portRangeMinimum, portRangeMaximum)
        {

        }

        public override ITransport CreateTransport(int localPort)
        {
            Socket newSocket;
            CreateSocket(localPort, false, out newSocket);
            // CreateSocket signals failure by leaving newSocket null, and then no transport is
            // created.
            if (newSocket == null)
                return null;

            return new UDPRealTransport(newSocket, this);
        }

        public override void Remove(ITransport transport)
        {
            // Only UDPRealTransport instances are closed; any other transport is ignored.
            var t = transport as UDPRealTransport;
            if (t == null)
                return;

            t.Close();
        }
    }
}
