using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Ozeki;

namespace Ozeki.Network
{
	/// <summary>
	/// Finds local addresses and converts subnet masks. The local address picked per remote address
	/// is cached for five minutes, and the cache is cleared whenever the address set changes.
	/// </summary>
	public static class NetworkAddressHelper
	{
		private const int LOCAL_ADDRESS_CACHE_TTL_SECONDS = 300;
		private const int NETWORK_TEST_REMOTE_PORT = 5060; // can be any port number

		private static ConcurrentDictionary<IPAddress, Tuple<IPAddress, DateTime>> localAddressByRemoteCache;

		static NetworkAddressHelper()
		{
			localAddressByRemoteCache = new ConcurrentDictionary<IPAddress, Tuple<IPAddress, DateTime>>();
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
		}

		private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			localAddressByRemoteCache.Clear();
		}

		public static IPAddress GetLocalIP()
		{
			// Connecting a UDP socket sends nothing; it only makes the OS choose the outgoing
			// interface, so any public address works as the target.
			var address = GetLocalAddressUsingUdpClient(IPAddress.Parse(FixedAddresses.IPv4));

			if (address == null)
			{
				// Falls back to loopback when there is no network or no route.
				return IPAddress.Loopback;
			}

			return address;
		}

		public static IPAddress GetLocalIPv6()
		{
			var address = GetLocalAddressUsingUdpClient(IPAddress.Parse(FixedAddresses.IPv6));

			if (address == null)
			{
				return IPAddress.IPv6Loopback;
			}

			return address;
		}

		public static Int32 ConvertSubnetToPrefix(string subnetMask)
		{
			Int32 SubnetNumber = 0;

			foreach (var oct in subnetMask.Split('.'))
			{
				for (byte pp = byte.Parse(oct); pp != 0; pp >>= 1)
					SubnetNumber += (pp & 1);
			}

			return SubnetNumber;
		}

		public static string ConvertPrefixToSubnet(int prefix)
        {
			// example: 
			// prefix=19 => SubNet=255.255.224.0
			// prefix=18 => SubNet=255.255.192.0		

			if (prefix < 0)
			{
				// A negative prefix gives an all-zero mask.
				return "0.0.0.0";
			}

			var subnet = "";

			var indexOfMaskStart = prefix / 8;// floor, but we do not need a new division variable => variable indexOfMaskStart is 0..4
			
			if (indexOfMaskStart == 4 || indexOfMaskStart > 4)
			{
				// A prefix of 32 or more is treated as a full mask.
				return "255.255.255.255";
			}

			// at most 3 iterations
			for (int c = (0 + 1); c <= indexOfMaskStart; c++)
			{
				subnet += "255.";
			}

			// prepare last nonzero part of subnet mask
			var indexOfRest = prefix % 8;// remainder

			// E.g. prefix 19: 2 full octets, then remainder 3 gives "11100000" = 224, and one ".0"
			// is added.
			var onesX = new String('1', indexOfRest);// used a new variable, instead of "restInMask", because of type conversion - i wanted to keep only "ones" as prefix (before conversion)
			var zerosX = new String('0', 8 - indexOfRest);
			var nn = Convert.ToInt32(onesX + zerosX, 2); // '2'= base2 = ones/zeros

			subnet += nn.ToString(); // add nonzero-postfix
			// prepare last nonzero part of subnet mask

			// prepare rest of subnet mask (after last nonzero-part-of-mask)
			var restToFill = (4 - (indexOfMaskStart + 1)); // 3..0 => at most(3 nums=>8*3=24)

			// Reached only when three full octets come before the partial one (prefix 24..31).
			if (restToFill == 0)// no more part to fill in!
            {
				return subnet;
            }

			for (int c = (0 + 1); c <= restToFill; c++)
			{
				subnet += ".0";
			}
			// prepare rest rest of subnet mask (after last nonzero-part-of-mask)

			// result
			return subnet;
		}

		/// <summary>
		/// Returns addresses only from interfaces that are up and not loopback. Any enumeration
		/// error yields an empty list, not an exception.
		/// </summary>
		public static List<IPAddress> GetLocalAddresses(bool includeIPv4 = true, bool includeIPv6 = false)
		{
			try
			{
				var result = new List<IPAddress>();
				var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface networkInterface in networkInterfaces)
				{
					if (networkInterface.OperationalStatus != OperationalStatus.Up)
						continue;

					if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
						continue;

					var ipProps = networkInterface.GetIPProperties();
					foreach (UnicastIPAddressInformation unicastAddress in ipProps.UnicastAddresses)
					{
						if (IPAddress.IsLoopback(unicastAddress.Address))
							continue;

						if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork && includeIPv4)
						{
							result.Add(unicastAddress.Address);
						}
						else if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6 && includeIPv6)
						{
							result.Add(unicastAddress.Address);
						}
					}
				}

				return result;
			}
			catch (Exception)
			{
				return new List<IPAddress>();
			}
		}

		public static string GetLocalAddress(string remoteAddress)
		{
			try
			{
				// The port only satisfies the resolver; nothing is sent.
				IPEndPoint remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteAddress, NETWORK_TEST_REMOTE_PORT, false);
				if (remoteEndPoint == null)
					return null;

				IPAddress localAddress = GetLocalAddressUsingUdpClient(remoteEndPoint.Address);
                if (localAddress == null)
                    return null;
                
				return localAddress.ToString();
			}
			catch (Exception ex)
			{
				OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, ex.Message);
				return null;
			}
		}

		//this method gets the local address that matches the remote address
		private static IPAddress GetLocalAddressUsingUdpClient(IPAddress remoteAddress)
		{
			//Do not use this method if there is no network
			if (!NetworkInterface.GetIsNetworkAvailable())
				return null;

			//Check if the local address for this remote address is in cache
			Tuple<IPAddress, DateTime> tupleFromCache;
			// An entry at least 300 seconds old is removed and looked up again.
			if (localAddressByRemoteCache.TryGetValue(remoteAddress, out tupleFromCache))
			{
				var currentTime = DateTime.Now;
				TimeSpan ts = currentTime.Subtract(tupleFromCache.Item2);
				if (ts.TotalSeconds < LOCAL_ADDRESS_CACHE_TTL_SECONDS)
				{
					return tupleFromCache.Item1;
				}
				else
				{
					//It is in cache, but too old
					Tuple<IPAddress, DateTime> oldItem;
					localAddressByRemoteCache.TryRemove(remoteAddress, out oldItem);
				}
			}

			try
			{
				IPAddress localAddress = null;
				//The address family of the local address must match the address family of the remote address
				if (remoteAddress.AddressFamily == AddressFamily.InterNetwork || remoteAddress.IsIPv4MappedToIPv6)
				{
					using (var clnt = new UdpClient())
					{
						// IPv4-mapped IPv6 addresses are unwrapped, so an IPv4 socket and local
						// address are used.
						clnt.Connect(remoteAddress.MapToIPv4(), NETWORK_TEST_REMOTE_PORT);
						localAddress = ((IPEndPoint)clnt.Client.LocalEndPoint).Address;
					}
				}
				else
				{
					using (var clnt = new UdpClient(AddressFamily.InterNetworkV6))
					{
						clnt.Connect(remoteAddress, NETWORK_TEST_REMOTE_PORT);
						localAddress = ((IPEndPoint)clnt.Client.LocalEndPoint).Address;
					}
				}

				if (localAddress != null)
				{
					// TryAdd keeps whichever entry another thread stored first.
					localAddressByRemoteCache.TryAdd(remoteAddress, new Tuple<IPAddress, DateTime>(localAddress, DateTime.Now));
				}

				return localAddress;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
