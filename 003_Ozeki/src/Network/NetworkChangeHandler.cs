/*
 * On each address-change notification, compares the host's current up, non-loopback IPv4 and IPv6
 * addresses with the local addresses the transport factory container reports, matching them by
 * string form. Addresses found only on the host are new, and addresses found only in the container
 * are removed. NetworkAddressChanged is raised only when at least one of the two lists is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Network
{
	public class NetworkChangeHandler
	{
		protected ITransportFactoryContainer TransportFactoryContainer { get; private set; }

		public event EventHandler<NetworkAddressChangedEventArgs> NetworkAddressChanged;

		public NetworkChangeHandler(DependencyContainer container)
		{
			TransportFactoryContainer = container.Resolve<ITransportFactoryContainer>();

			NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
		}

		private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			List<IPAddress> ipAddresses = NetworkAddressHelper.GetLocalAddresses(true, true);
			List<string> fixedAddresses = TransportFactoryContainer.GetLocalAddresses();

			// Example: the host has A and B and the container lists A and C; new is B and removed
			// is C, so the event is raised.
			List<string> newAddresses = new List<string>();
			foreach (IPAddress ipAddress in ipAddresses)
			{
				string address = ipAddress.ToString();
				if (!fixedAddresses.Contains(address))
					newAddresses.Add(address);
			}

			List<string> removedAddresses = new List<string>();
			foreach (string address in fixedAddresses)
			{
				if (!ipAddresses.Any(x => x.ToString() == address))
					removedAddresses.Add(address);
			}

			if (newAddresses.Count == 0 && removedAddresses.Count == 0)
				return;

			OnNetworkAddressChanged(newAddresses, removedAddresses);
		}

		private void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs eventArgs)
		{
		}

		private void OnNetworkAddressChanged(IEnumerable<string> newAddresses, IEnumerable<string> removedAddresses)
		{
			EventHandler<NetworkAddressChangedEventArgs> handler = NetworkAddressChanged;

			if (handler != null)
				handler(this, new NetworkAddressChangedEventArgs(newAddresses, removedAddresses));
		}

	}
}
