/*
 * Turns a transport's byte chunks into protocol packets. ProtocolHandlerContainer keeps handlers
 * in the order they were added. TCPClient appends each received chunk to its TCPStream and, under
 * a per-client lock, offers the unread bytes to each handler in turn; the first one that parses a
 * packet also processes it. When the transport closes, the client unsubscribes, closes the stream
 * and raises Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
	class ProtocolHandlerContainer
	{
		List<IProtocolHandler> protocols;

		public IEnumerable<IProtocolHandler> Protocols
		{
			get { return protocols; }
		}

		public ProtocolHandlerContainer()
		{
			protocols = new List<IProtocolHandler>();
		}

		public void Add(IProtocolHandler protocolHandler)
		{
			protocols.Add(protocolHandler);
		}
	}

	public class TCPClient : ITCPClient
	{
		ITransport transport;

		TCPStream _stream;
		object _sync;
		ProtocolHandlerContainer _protocols;

        public bool IsConnected { get; private set; }

        public string RemoteAddress
        {
            get { return transport.RemoteAddress; }
        }

        public Int32 RemotePort
        {
            get { return transport.RemotePort; }
        }

		public event EventHandler Disconnected;

		internal TCPClient(ITransport paramtransport, bool isConnected, ProtocolHandlerContainer protocols)
		{
			_sync = new object();
			_stream = new TCPStream();
			_protocols = protocols;

            IsConnected = isConnected;

			transport = paramtransport;
			transport.PacketReceived += Transport_PacketReceived;
			transport.Closed += Transport_Closed;
		}

		/// <summary>
		/// Refuses to connect again while IsConnected is true; otherwise IsConnected takes the
		/// transport's result.
		/// </summary>
		public bool Connect(string remoteHost, Int32 remotePort)
		{
            if (IsConnected)
            {
                return false;
            }

            bool success = transport.Connect(remoteHost, remotePort);
            IsConnected = success;

            return success;
		}

		private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
		{
			lock (_sync)
			{
				_stream.Write(e.Item.Item2);
				// One chunk may hold several packets; parsing repeats until none is left.
				while (ProcessStream())
				{
				}
			}
		}

		private void Transport_Closed(object sender, EventArgs e)
		{
			OnDisconnected();
		}

		/// <summary>
		/// ParsePacket reports through length the bytes it left unconsumed, and the difference is
		/// passed to SetPosition. Example: with 100 unread bytes and a 60-byte packet, length comes
		/// back as 40, so read is 60. With no handlers, length stays at the buffer size and read is
		/// 0.
		/// </summary>
		private bool ProcessStream()
		{
			byte[] buffer = _stream.Read();

			Int32 length = buffer.Length;

			IProtocolHandler protocolHandler = null;

			object packet = null;
			foreach (IProtocolHandler procol in _protocols.Protocols)
			{
				packet = procol.ParsePacket(buffer, out length);
				if (packet != null)
				{
					protocolHandler = procol;
					break;
				}
			}

			Int32 read = buffer.Length - length;
			_stream.SetPosition(read);

			if (protocolHandler == null)
				return false;

			protocolHandler.ProcessPacket(packet);
			return true;
		}

		private void CleanUp()
		{
			transport.PacketReceived -= Transport_PacketReceived;
			transport.Closed -= Transport_Closed;

			_stream.Close();
		}

		void OnDisconnected()
		{
			CleanUp();

			var handler = Disconnected;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
