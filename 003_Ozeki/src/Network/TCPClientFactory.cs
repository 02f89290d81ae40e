/*
 * Builds server-side TCPClient instances that start marked as connected and share the protocol
 * handlers; when one disconnects, its transport is handed to the transport factory's Remove.
 */
using System.Collections.Concurrent;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Network
{
	class TCPClientFactory
	{
		ProtocolHandlerContainer _protocols;
		ITransportFactory _transportFactory;

		public TCPClientFactory(ProtocolHandlerContainer protocols, ITransportFactory transportFactory)
		{
			_protocols = protocols;
			_transportFactory = transportFactory;
		}

		public ITCPClient CreateServerSideClient(ITransport transport)
		{
			TCPClient client = new TCPClient(transport, true, _protocols);

			client.Disconnected += (sender, e) => _transportFactory.Remove(transport);
			
			return client;
		}
	}
}
