/*
 * Windows change source that subscribes in its constructor to the framework's
 * System.Net.NetworkInformation.NetworkChange events and re-raises each with itself as sender.
 * Those are static events and the subscriptions are never removed, so an instance stays alive and
 * keeps forwarding for the life of the process.
 */
using System;

namespace Ozeki.Network
{
	internal class NetworkChangeWindows : INetworkChange
	{
        public NetworkChangeWindows()
        {
			System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
			System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
		}

        private void NetworkChange_NetworkAddressChanged(object sender, System.EventArgs e)
        {
			EventHandler eventInfo = NetworkAddressChanged;

			if (eventInfo != null)
            {
				eventInfo(this, e);
            }
		}

		private void NetworkChange_NetworkAvailabilityChanged(object sender, System.EventArgs e)
		{
			EventHandler eventInfo = NetworkAvailabilityChanged;

			if (eventInfo != null)
			{
				eventInfo(this, e);
			}
		}

        public event EventHandler NetworkAvailabilityChanged;

        public event EventHandler NetworkAddressChanged;
    }
}
