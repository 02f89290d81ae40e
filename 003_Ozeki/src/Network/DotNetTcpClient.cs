/*
 * Wraps a TcpClient as an exclusive TCP transport bound to a fixed local address and port; Init
 * must run before Connect, Send or IsConnected. After Connect, only one read is outstanding at a
 * time: each result is copied, raised through PacketReceived with the resolved remote endpoint,
 * and only then is the next read posted. A zero-byte or failed read, or Close, ends the loop and
 * raises Closed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Ozeki;
using Ozeki.Common;

namespace Ozeki.Network
{
	public class DotNetTcpClient : ITransport
	{
		/// <summary>
		/// 4 * 1024 * 1024 = 4,194,304 bytes, used both for the managed receive array and for the
		/// socket's OS receive buffer.
		/// </summary>
		internal const int RECEIVE_BUFFER_SIZE = 4 * 1024 * 1024;

		TcpClient _tcpClient;
		IPEndPoint _remoteEP;

		Byte[] _receiveBuffer;
		Int32 _receiveBufferLength;

		bool _closed;

		/// <summary>
		/// AddressFamily is set only when localAddress parses as an IP literal; for a host name it
		/// keeps its default, so Connect does not prefer IPv6.
		/// </summary>
		public DotNetTcpClient(string localAddress, int localPort)
		{
			LocalAddress = localAddress;
			LocalPort = localPort;

			IPAddress localEndPoint;
			if (IPAddress.TryParse(localAddress, out localEndPoint))
			{
                AddressFamily = localEndPoint.AddressFamily;
			}
		}

		/// <summary>
		/// Binding to the local endpoint throws if the port is taken; any exception yields false,
		/// which the factory treats as a cue to try another port.
		/// </summary>
		internal bool Init()
		{
			try
			{
				IPEndPoint localEP = IPEndPointResolver.CreateIPEndPoint(LocalAddress, LocalPort, false);
				_tcpClient = new TcpClient(localEP);

				_receiveBuffer = new Byte[RECEIVE_BUFFER_SIZE];
				_receiveBufferLength = _receiveBuffer.Length;

				_tcpClient.Client.ReceiveBufferSize = RECEIVE_BUFFER_SIZE;
				return true;
			}
			catch (Exception)
			{
			}

			return false;
		}

		public System.Net.Sockets.AddressFamily AddressFamily
		{
			get;
			private set;
		}

		public string RemoteAddress
		{
			get;
			private set;
		}

		public int RemotePort
		{
			get;
			private set;
		}

		public string LocalAddress
		{
			get;
			private set;
		}

		public int LocalPort
		{
			get;
			private set;
		}

		public TransportType Protocol
		{
			get { return TransportType.Tcp; }
		}

		public bool IsConnected
		{
			get { return _tcpClient.Connected; }
		}

		public TransportShareMode ShareMode
		{
			get { return TransportShareMode.Exclusive; }
		}

		public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, Byte[]>>> PacketHandler
		{
			get;
			set;
		}

		public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, Byte[]>>> PacketReceived;

		public event EventHandler<EventArgs> Closed;

		public void Send(IPacket packet, IPEndPoint remoteEP = null)
		{
			try
			{
				Socket socket = _tcpClient.Client;
				socket.Send(packet.Bytes);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The remote endpoint is resolved only to label received packets, while the socket
		/// connects by host name; any failure returns false and posts no receive.
		/// </summary>
		public bool Connect(string remoteEndPoint, int remotePort)
		{
			try
			{
				RemoteAddress = remoteEndPoint;
				RemotePort = remotePort;
                
				bool preferIPv6 = (AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);

				_remoteEP = IPEndPointResolver.CreateIPEndPoint(remoteEndPoint, remotePort, preferIPv6);
				_tcpClient.Connect(remoteEndPoint, remotePort);
				BeginReceive();
				return true;
			}
			catch (Exception)
			{
			}

			return false;
		}

		private void BeginReceive()
		{
			try
			{
				if (!_closed)
					_tcpClient.Client.BeginReceive(_receiveBuffer, 0, _receiveBufferLength, SocketFlags.None, ReceiveCallback, null);
			}
			catch (Exception)
			{
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			int ret = 0;

			try
			{
				ret = _tcpClient.Client.EndReceive(ar);
			}
			catch (Exception)
			{
			}

			// Zero bytes (the peer closed) or a failed EndReceive closes the transport; a new
			// receive would complete at once with zero bytes again, call back on the same stack and
			// overflow it.
			if (ret > 0)
			{
				// Copying out the bytes lets the shared receive buffer be refilled by the next
				// read without changing what handlers hold.
				Byte[] packet = new Byte[ret];
				Array.Copy(_receiveBuffer, 0, packet, 0, ret);

				OnPacketReceived(_remoteEP, packet);
				BeginReceive();
			}
			else if (!_closed)
			{
				Close();
			}
		}

		public void Close()
		{
			try
			{
				// The flag is set before the socket closes so that a receive completing afterwards
				// does not re-arm; Closed is raised even if closing throws.
				_closed = true;
				_tcpClient.Client.Close(0);
			}
			catch (Exception)
			{
			}

			OnClosed();
		}

		private void OnClosed()
		{
			var handler = Closed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void OnPacketReceived(IPEndPoint remoteEP, Byte[] packet)
		{
			GenericEventArgs<OzTuple<IPEndPoint, Byte[]>> args = new GenericEventArgs<OzTuple<IPEndPoint, Byte[]>>(new OzTuple<IPEndPoint, Byte[]>(remoteEP, packet));

			var handler = PacketReceived;
			if (handler != null)
			{
				handler(this, args);
			}
		}
	}
}
