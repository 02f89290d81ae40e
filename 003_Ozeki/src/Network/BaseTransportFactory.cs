/*
 * Base for transport factories that hands out local ports from a configured range, wrapping to the
 * minimum after the maximum, and can insist on even ports. The constructor fills a pool of 500
 * reusable SocketAsyncEventArgs and creates a buffer pool for subclasses. Subclasses implement
 * transport creation, listening and removal.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
	public abstract class BaseTransportFactory : ITransportFactory
	{
		private int nextPort;
		private int portRangeMinimumValue;
		protected SocketAsyncBufferPool BufferManager;
		protected ObjectPool<SocketAsyncEventArgs> SocketAsyncEventArgsPool;

		public int MinPort
		{
			get { return portRangeMinimumValue; }
			// Raising the minimum pulls the next-port cursor up with it, so the first port handed
			// out afterwards is above the new minimum. Lowering the minimum leaves the cursor
			// where it is.
			set
			{
				portRangeMinimumValue = value;
				if (portRangeMinimumValue > nextPort)
				{
					nextPort = portRangeMinimumValue;
				}
			}
		}

		public int MaxPort { get; set; }

		public string? LocalAddress { get; set; }

		public abstract IEnumerable<int> ReservedPorts { get; }

		public abstract TransportType TransportType { get; }

		public abstract ITransport? CreateTransport(bool evenPort);

		public abstract ITransport? CreateTransport(int localPort);

		public abstract bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);

		public abstract UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);

		public abstract void Remove(ITransport transport);

		public abstract void Close();

		protected BaseTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
		{
			LocalAddress = localAddress;
			MinPort = portRangeMinimum;
			MaxPort = portRangeMaximum;
			SocketAsyncEventArgsPool = new ObjectPool<SocketAsyncEventArgs>(null);
			for (int i = 0; i < 500; i++)
			{
				SocketAsyncEventArgsPool.ReleaseReusable(new SocketAsyncEventArgs());
			}
			BufferManager = new SocketAsyncBufferPool(100, 8192);
		}

		/// <summary>
		/// The shared cursor advances before it is returned. With range 5000-5010 on a fresh
		/// factory, the first port is 5001, and MinPort itself only comes back after the cursor
		/// reaches MaxPort and wraps. With evenPort set, an odd result recurses to step again, and
		/// after six odd results in a row the method returns 0 to signal that no port was found.
		/// </summary>
		protected int NextPort(bool evenPort, int counter = 0)
		{
			if (nextPort >= MaxPort)
			{
				Interlocked.Exchange(ref nextPort, MinPort);
			}
			else
			{
				Interlocked.Increment(ref nextPort);
			}
			if (evenPort)
			{
				Interlocked.Increment(ref counter);
				if (nextPort % 2 != 0)
				{
					if (counter == 6)
					{
						return 0;
					}
					return NextPort(true, counter);
				}
			}
			return nextPort;
		}

		public override string ToString()
		{
			return $"BaseTransportFactory. Local address: {LocalAddress} Port range: {MinPort}-{MaxPort}. Next port: {nextPort}";
		}
	}
}
