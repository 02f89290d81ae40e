/*
 * Answers subnet questions about local IPv4 and IPv6 addresses by combining byte-level mask
 * arithmetic with the machine's network interface list. Subnet masks come from the interfaces
 * through a private helper that asks IPInfoTools on Linux and the framework elsewhere. Prefix
 * lengths come straight from the unicast address entries. IsInSameSubnet and GetNetworkInformation
 * build on these lookups and comparisons, so interface data is read again on every call.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network;

/// <summary>
/// Adding additional IPAddress functionality.
/// </summary>
public static class IPAddressExtensions {

    public static IPAddress GetSubnetMask(IPAddress localIP)
    {
        if (localIP.AddressFamily != AddressFamily.InterNetwork)
        {
            throw new ArgumentException("GetSubnetMask can only be used with IPv4 addresses.");
        }
        foreach (var itf in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (itf.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
            var v4 = itf.GetIPProperties().UnicastAddresses;
            foreach (var item in v4)
            {
                var subnetMask = GetSubnetMask(itf.Name, item);
                if(item.Address.ToString() == localIP.ToString()) 
                {
                    return subnetMask;
                }
            }
        }
        return IPAddress.Parse("255.255.255.0");
    }

    /// <summary>
    /// Returns the prefix length of the first non-loopback interface address equal to
    /// localIpAddress, or -1 when none matches. Input that is not IPv6 throws ArgumentException.
    /// </summary>
    public static int GetPrefixLength(IPAddress localIpAddress)
    {
        if (localIpAddress.AddressFamily != AddressFamily.InterNetworkV6)
        {
            throw new ArgumentException("GetPrefixLength can only be used with IPv6 addresses.");
        }

        foreach (var itf in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (itf.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
            var addrs = itf.GetIPProperties().UnicastAddresses;
            foreach (var addr in addrs)
            {
                if (addr.Address.AddressFamily == AddressFamily.InterNetworkV6 && addr.Address.Equals(localIpAddress))
                {
                    return addr.PrefixLength;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Sets every host bit by OR-ing each address byte with the inverted mask byte: address byte 10
    /// under mask byte 240 gives 10 | 15 = 15. The address and mask must have the same byte length.
    /// </summary>
    public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask) {
        byte[] ipAdressBytes = address.GetAddressBytes();
        byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

        if (ipAdressBytes.Length != subnetMaskBytes.Length) {
            throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
        }

        byte[] broadcastAddress = new byte[ipAdressBytes.Length];
        for (int i = 0; i < broadcastAddress.Length; i++) {
            broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
        }
        return new IPAddress(broadcastAddress);
    }

    /// <summary>
    /// Clears every host bit by AND-ing each byte with its mask byte: under mask byte 240, byte 10
    /// gives 0 and byte 200 gives 192. The lengths must match.
    /// </summary>
    public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask) {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length) {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++) {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }

    /// <summary>
    /// Uses the mask or prefix configured for localIP, so remoteIP is judged against the local
    /// side's subnet. An IPv6 address found on no interface yields -1, which IsInSameSubnetIPv6
    /// rejects with ArgumentOutOfRangeException.
    /// </summary>
    public static bool IsInSameSubnet(this IPAddress localIP, IPAddress remoteIP)
    {
        if (localIP.AddressFamily == AddressFamily.InterNetwork)
        {
            var subnetMask = GetSubnetMask(localIP);
            return IsInSameSubnetIPv4(localIP, remoteIP, subnetMask);
        }
        else if (localIP.AddressFamily == AddressFamily.InterNetworkV6)
        {
            int prefixLength = GetPrefixLength(localIP);
            return IsInSameSubnetIPv6(localIP, remoteIP, prefixLength);
        }
        else
        {
            throw new Exception("Unsupported address family. Only IPv4 and IPv6 addresses are supported.");
        }
    }


    /// <summary>
    /// Two IPv4 addresses share a subnet when their network addresses under the same mask are
    /// equal.
    /// </summary>
    public static bool IsInSameSubnetIPv4(IPAddress localIP, IPAddress remoteIP, IPAddress subnetMask)
    {
            if (localIP == null) throw new ArgumentNullException(nameof(localIP));
            if (remoteIP == null) throw new ArgumentNullException(nameof(remoteIP));
            if (subnetMask == null) throw new ArgumentNullException(nameof(subnetMask));

            if (localIP.AddressFamily != AddressFamily.InterNetwork || remoteIP.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Both addresses must be IPv4.");
            }

            var remoteNetwork = remoteIP.GetNetworkAddress(subnetMask);
            var localNetwork = localIP.GetNetworkAddress(subnetMask);

            return remoteNetwork.Equals(localNetwork);
    }

    public static bool IsInSameSubnetIPv6(IPAddress a, IPAddress b, int prefixLength)
    {
        if (a == null) throw new ArgumentNullException(nameof(a));
        if (b == null) throw new ArgumentNullException(nameof(b));

        if (a.AddressFamily != AddressFamily.InterNetworkV6 || b.AddressFamily != AddressFamily.InterNetworkV6)
        {
            throw new ArgumentException("Both addresses must be IPv6.");
        }

        if (prefixLength < 0 || prefixLength > 128)
        {
            throw new ArgumentOutOfRangeException(nameof(prefixLength), "Prefix length must be between 0 and 128.");
        }

        byte[] aBytes = a.GetAddressBytes();
        byte[] bBytes = b.GetAddressBytes();

        // The whole bytes covered by the prefix must match exactly, and then only the top
        // remainingBits of the next byte are compared. For prefix 60, fullBytes is 7,
        // remainingBits is 4 and the mask is ~(255 >> 4) = 0xF0. Prefix 128 compares all 16 bytes
        // without reading past the array, and prefix 0 always matches.
        int fullBytes = prefixLength / 8;
        int remainingBits = prefixLength % 8;

        for (int i = 0; i < fullBytes; i++)
        {
            if (aBytes[i] != bBytes[i]) return false;
        }

        if (remainingBits > 0)
        {
            byte mask = (byte)~(byte.MaxValue >> remainingBits);
            if ((aBytes[fullBytes] & mask) != (bBytes[fullBytes] & mask))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first unicast address on an adapter that is up, has the same family as ipAddress
    /// and shares its subnet, judged by that entry's own mask or prefix. Unlike the mask lookup,
    /// this search does not skip loopback adapters. For IPv6 the mask slot holds IPAddress.Any.
    /// When nothing matches, the result is flagged false with null addresses and prefix -1.
    /// </summary>
    public static NetworkInfo GetNetworkInformation(IPAddress ipAddress)
    {
        NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
        foreach (var adapter in adapters)
        {
            if (!adapter.OperationalStatus.Equals(OperationalStatus.Up))
            {
                continue;
            }
            var properties = adapter.GetIPProperties();

            foreach (var unicastAddress in properties.UnicastAddresses)
            {
                if (unicastAddress.Address.AddressFamily != ipAddress.AddressFamily) continue;  // IPv4/IPv6 mismatch

                if (ipAddress.AddressFamily == AddressFamily.InterNetwork && unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    var subnetMask = IPAddressExtensions.GetSubnetMask(adapter.Name, unicastAddress);
                    // Check if the target IP is within the same subnet as the unicast address.
                    if (IPAddressExtensions.IsInSameSubnetIPv4(ipAddress, unicastAddress.Address, subnetMask))
                    {
                        return new NetworkInfo(true, unicastAddress.Address, subnetMask, unicastAddress.PrefixLength);
                    }
                }
                else if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6 && unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    int prefixLength = unicastAddress.PrefixLength;
                    if (IPAddressExtensions.IsInSameSubnetIPv6(ipAddress, unicastAddress.Address, prefixLength))
                    {
                        return new NetworkInfo(true, unicastAddress.Address, IPAddress.Any, prefixLength);
                    }
                }
            }
        }

        return new NetworkInfo(false, null, null, -1);
    }

    /// <summary>
    /// On Linux the mask is read by interface name instead of from IPv4Mask. IPAddress.Parse throws
    /// if the returned text is not an address.
    /// </summary>
    private static IPAddress GetSubnetMask(string iname, UnicastIPAddressInformation info)
    {
        if (!OSHelper.IsLinux)
        {
            return info.IPv4Mask;
        }
        var mask = IPInfoTools.GetIPv4Mask(iname);
        return IPAddress.Parse(mask);
    }
}
