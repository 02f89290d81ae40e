/*
 * Accepts incoming TCP connections through a TCPTransportFactory on a 20000-48000 port range,
 * wraps each accepted transport as a TCPClient sharing this listener's protocol handlers, and
 * tracks clients by remote endpoint until they disconnect. Only one port is listened on at a time,
 * and the lock orders Listen, StopListen and accept callbacks.
 */
using System;
using Ozeki.Common;
using Ozeki.Network;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net;

namespace Ozeki.Network
{
	public class TCPListener
	{
		ITransportFactory _transportFactory;
		ConcurrentDictionary<IPEndPoint, ITCPClient> _clients;
		TCPClientFactory _clientFactory;
		ProtocolHandlerContainer _protocols;
		object _sync;
		Int32 _listenedPort;
		bool _listening;

		public TCPListener(string localAddress)
		{
			_transportFactory = new TCPTransportFactory(localAddress, 20000, 48000);
			_clients = new ConcurrentDictionary<IPEndPoint, ITCPClient>();
			_protocols = new ProtocolHandlerContainer();

			_clientFactory = new TCPClientFactory(_protocols, _transportFactory);
			_sync = new object();
		}

		public bool Listen(Int32 port)
		{
			lock (_sync)
			{
				if (_listening)
					return false;

				var result = _transportFactory.ListenPort(port, Callback);
				if (result)
				{
					_listenedPort = port;
					// A new listen starts from an empty client table.
					_clients = new ConcurrentDictionary<IPEndPoint, ITCPClient>();
				}

				_listening = result;
				return result;
			}
		}

		public bool StopListen()
		{
			lock (_sync)
			{
				if (!_listening)
					return false;

				// Listening stays on unless the factory reports Success, so a failed unsubscribe
				// can be retried.
				var result = _transportFactory.UnsubscribeListenPort(_listenedPort, Callback);
				if (result == UnsubscribePortResult.Success)
					_listening = false;

				return result == UnsubscribePortResult.Success;
			}
		}

		public void AddProtocol(IProtocolHandler protocolHandler)
		{
			_protocols.Add(protocolHandler);
		}

		void Callback(object sender, GenericEventArgs<ITransport> e)
		{
			lock (_sync)
			{
				var client = _clientFactory.CreateServerSideClient(e.Item);
				client.Disconnected += client_Disconnected;


				IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(e.Item.RemoteAddress, e.Item.RemotePort, false);

				_clients.TryAdd(remoteEP, client);
			}
		}

		void client_Disconnected(object sender, EventArgs e)
		{
			ITCPClient client = sender as ITCPClient;
			if (client == null)
				return;

			client.Disconnected -= client_Disconnected;

			// The key is rebuilt from the client's address and port; IPEndPoint compares by value,
			// so it matches the key stored on accept.
			IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(client.RemoteAddress, client.RemotePort, false);

			_clients.TryRemove(remoteEP, out client);
		}
	}
}
