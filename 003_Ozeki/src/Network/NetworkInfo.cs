/*
 * Immutable record of whether an address is on a local network, with the matching local address,
 * netmask and prefix length, all set once in the constructor.
 */
using System.Net;

namespace Ozeki.Network
{
	public class NetworkInfo
	{
		public NetworkInfo(bool isLocalAddress, IPAddress localAddress, IPAddress netMask, int prefixLength)
		{
			IsLocalNetworkAddress = isLocalAddress;
			LocalAddress = localAddress;
			NetMask = netMask;
			PrefixLength = prefixLength;
		}

		public bool IsLocalNetworkAddress
		{
			get;
			private set;
		}

		public IPAddress LocalAddress
		{
			get;
			private set;
		}

		public IPAddress NetMask
		{
			get;
			private set;
		}

		public int PrefixLength
		{
			get;
			private set;
		}
	}
}
