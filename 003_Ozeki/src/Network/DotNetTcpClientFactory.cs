/*
 * Hands out DotNetTcpClient transports on the local address, walking a counter round the inclusive
 * MinPort..MaxPort range and keeping each transport that binds. The lock in the port-searching
 * overload guards the counter and the client list, and a port that fails to bind is skipped.
 * Listening is not offered, and Remove drops a transport from the list and closes it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ozeki;
using Ozeki.Common;

namespace Ozeki.Network
{
	public class DotNetTcpClientFactory : ITransportFactory
	{
		int portCounter;
		object sync;

		List<DotNetTcpClient> clients;

		public DotNetTcpClientFactory(string localAddress, int minPort, int maxPort)
		{
			MinPort = minPort;
			MaxPort = maxPort;

			LocalAddress = localAddress;

			ReservedPorts = new List<int>();

			sync = new object();
			clients = new List<DotNetTcpClient>();

			// Starting one below MinPort makes the first search try MinPort itself.
			portCounter = minPort - 1;
		}

		public int MinPort { get; set; }
		public int MaxPort { get; set; }

		public IEnumerable<int> ReservedPorts { get; private set; }

		public string LocalAddress
		{
			get;
			private set;
		}

		public TransportType TransportType
		{
			get { return TransportType.Tcp; }
		}

		/// <summary>
		/// After one wrap the search stops once the counter reaches its start point again, and it
		/// returns null. Even-port example with MinPort 10000 and MaxPort 10003 on a fresh factory:
		/// it tries 10000, then 10001 is bumped to 10002, then 10003 has no even successor so the
		/// counter wraps to 10000 and tries it again; the next step gives 10001, at or past the
		/// start 9999, so the search ends.
		/// </summary>
		public ITransport CreateTransport(bool evenPort = false)
		{
			lock (sync)
			{
				int start = portCounter;
				bool restarted = false;

				while (true)
				{
					// Increase the port with 1
					portCounter++;

					// Check if we tried all available ports
					if (restarted && portCounter >= start)
						break;

					// We reached the upper bound of the port range, so we need to start from the beginning
					if (portCounter > MaxPort)
					{
						restarted = true;
						portCounter = MinPort;
					}

					if (!evenPort)
					{
						// Any port is accepted so try it
						ITransport result = CreateTransport(portCounter);
						if (result != null)
							return result;
					}
					else
					{
						// Only even port numbers are accepted
						if (portCounter % 2 == 1 && portCounter + 1 > MaxPort)
						{
							restarted = true;
							portCounter = MinPort;
						}

						// Increase the port number - it currently is an odd number
						if (portCounter % 2 != 0)
							portCounter++;

						ITransport result = CreateTransport(portCounter);
						if (result != null)
							return result;
					}
				}
			}

			return null;
		}

		public ITransport CreateTransport(int localPort)
		{
			try
			{
				var transport = new DotNetTcpClient(LocalAddress, localPort);
				if (transport.Init())
				{
					clients.Add(transport);
					return transport;
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		public bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
		{
			return false;
		}

		public UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
		{
			return UnsubscribePortResult.NotSuccess;
		}

		public void Remove(ITransport transport)
		{
			DotNetTcpClient dotNetTcpClient = transport as DotNetTcpClient;
			if(dotNetTcpClient == null)
				return;

			clients.Remove(dotNetTcpClient);
			dotNetTcpClient.Close();
		}

		public void Close()
		{
			clients = new List<DotNetTcpClient>();
		}
	}
}
