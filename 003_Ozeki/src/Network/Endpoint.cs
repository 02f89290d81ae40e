/*
 * Value type for a network endpoint: an address string, a port and a transport, with equality over
 * all three, an IP endpoint resolved once and cached, and a display form that brackets IPv6
 * literals.
 */
using System;
using System.Net;

namespace Ozeki.Network;

public class Endpoint
{
    private IPEndPoint ipEndPoint;

    public string Address { get; private set; }

    public int Port { get; private set; }

    public TransportType Transport { get; private set; }

    public Endpoint(string address, TransportType transport, int port)
    {
        Address = address;
        Port = port;
        Transport = transport;
    }

    public override int GetHashCode()
    {
        // Equal endpoints have equal fields and so equal sums, which keeps hashing consistent with
        // Equals.
        return Address.GetHashCode() + Port.GetHashCode() + Transport.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj is not Endpoint endpoint)
        {
            return false;
        }
        if (Address.Equals(endpoint.Address) && Port.Equals(endpoint.Port))
        {
            return Transport.Equals(endpoint.Transport);
        }
        return false;
    }

    public IPEndPoint AsIPEndpoint()
    {
        // Resolved on the first call and then reused; the cache stays valid because Address and
        // Port are only set in the constructor.
        return ipEndPoint ??= IPEndPointResolver.CreateIPEndPoint(Address, Port, false);
    }

    public override string ToString()
    {
        string text = Address;
        if (text.Contains(":") && !text.StartsWith("["))
        {
            text = "[" + text + "]";
        }
        return $"{text}:{Port} ({Transport})";
    }
}
