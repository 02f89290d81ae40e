/*
 * Reports a detected NAT type and public address to event handlers. The internal constructor
 * starts as Unknown with no address, and ToString shows only the type.
 */
using System;
using System.Net;

namespace Ozeki.Network;

/// <summary>
/// Used to encapsulate NAT info.
/// </summary>
public class NatInfo : EventArgs {
    public NatType NatType { get; private set; }
    public IPAddress PublicAddress { get; private set; }

    internal NatInfo() {
        NatType = NatType.Unknown;
    }

    public NatInfo(NatType type, IPAddress ipAddress) {
        NatType = type;
        PublicAddress = ipAddress;
    }

    public override string ToString() {
        return NatType.ToString();
    }
}
