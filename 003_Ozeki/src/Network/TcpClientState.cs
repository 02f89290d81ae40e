/*
 * Holds one receive buffer of DotNetTcpClient's 4 MiB size per instance.
 */
using System;

namespace Ozeki.Network
{
	class TcpClientState
	{
		public Byte[] Buffer { get; private set; }

		public TcpClientState()
		{
			Buffer = new Byte[Ozeki.Network.DotNetTcpClient.RECEIVE_BUFFER_SIZE];
		}
	}
}
