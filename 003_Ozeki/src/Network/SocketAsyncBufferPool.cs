/*
 * Gives each SocketAsyncEventArgs a newly allocated 8192-byte buffer spanning the whole array;
 * nothing is pooled, and freeing does nothing.
 */
using System;
using Ozeki.Network;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace Ozeki.Network
{
	public class SocketAsyncBufferPool
	{
		private const int BUFFER_LENGTH = 8192;

		public SocketAsyncBufferPool(int bufferCount, int bufferSize)
		{
		}
		public void SetBuffer(SocketAsyncEventArgs args)
		{
			args.SetBuffer(new Byte[BUFFER_LENGTH], 0, BUFFER_LENGTH);
		}
		public void FreeBuffer(SocketAsyncEventArgs args)
		{
		}
	}
}
