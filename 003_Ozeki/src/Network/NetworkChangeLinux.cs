/*
 * Linux change source; nothing here hooks a system notification or raises either event.
 */
using System;

namespace Ozeki.Network
{
	internal class NetworkChangeLinux: INetworkChange
	{
        public NetworkChangeLinux()
        {
        }

        public event EventHandler NetworkAvailabilityChanged;

        public event EventHandler NetworkAddressChanged;
    }
}
