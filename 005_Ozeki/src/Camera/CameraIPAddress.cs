/*
 * Holds a camera's addressing mode: a DHCP flag plus an optional address that defaults to null.
 */
using System;

namespace Ozeki.Camera
{
    internal class CameraIPAddress
    {
        public bool DHCP { get; private set; }
        public string Address { get; private set; }

        internal CameraIPAddress(Boolean dhcp, String address = null)
        {
            this.DHCP = dhcp;
            this.Address = address;
        }
    }
}
