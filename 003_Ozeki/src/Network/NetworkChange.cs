/*
 * Static facade that picks a platform change source through NetworkChangeFactory on first use and
 * re-raises its availability and address events to every static subscriber. Senders are replaced
 * by a fresh object, so handlers cannot reach the platform source.
 */
using System;

namespace Ozeki.Network
{
	public static class NetworkChange
    {
		private static INetworkChange inner;

		public static event EventHandler NetworkAvailabilityChanged;

		public static event EventHandler NetworkAddressChanged;

		static NetworkChange()
        {
			inner = NetworkChangeFactory.Create();

			inner.NetworkAvailabilityChanged += inner_NetworkAvailabilityChanged;
			inner.NetworkAddressChanged += inner_NetworkAddressChanged;
		}

		private static void inner_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
			var handler = NetworkAvailabilityChanged;
			if (handler != null)
            {
				handler(new object(), e);
            }
        }

		private static void inner_NetworkAddressChanged(object sender, EventArgs e)
		{
			var handler = NetworkAddressChanged;
			if (handler != null)
			{
				handler(new object(), e);
			}
		}
	}
}
