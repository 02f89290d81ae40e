/*
 * Finds a server's IP endpoint for a domain via DNS: it chooses DNS servers, queries the SRV
 * record for the service and protocol under the domain, takes the best-ranked record, then looks
 * up an address for its target and pairs it with the SRV port. Every query uses the same server
 * list, and any failure yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ozeki.Network;

public static class SipDomainNameResolver
{
    public static IPEndPoint GetSipServerAddress(string domain, SRVProtocol prot = SRVProtocol.UDP, IPAddress dnsServerAddress = null, bool preferIPv6 = false)
    {
        // Shortcut that fixes the service to SIP; the protocol defaults to UDP.
        return GetSipServerAddress(domain, SRVService.Sip, prot, dnsServerAddress, preferIPv6);
    }

    public static IPEndPoint GetSipServerAddress(string baseDomain, SRVService srvService, SRVProtocol srvProtocol, IPAddress dnsServerAddress = null, bool preferIPv6 = false)
    {
        try
        {
            IPAddress[] dnsAddresses = GetDnsAddresses(dnsServerAddress);
            SRVRecord srvRecord = TryResolveSrv(baseDomain, srvService, srvProtocol, dnsAddresses);
            if (srvRecord == null)
            {
                return null;
            }
            string target = srvRecord.Target;
            int port = srvRecord.Port;
            if (string.IsNullOrWhiteSpace(target))
            {
                return null;
            }
            AddressRecord addressRecord = TryResolveAddress(target, preferIPv6, dnsAddresses);
            // When IPv6 was asked for but nothing usable came back, an IPv4 lookup is tried before
            // giving up.
            if (addressRecord == null && preferIPv6)
            {
                addressRecord = TryResolveAddress(target, false, dnsAddresses);
            }
            if (addressRecord == null)
            {
                return null;
            }
            return new IPEndPoint(addressRecord.IPAddress, port);
        }
        catch (Exception)
        {
            // Any exception from the lookups, including one caused by a null response, becomes a
            // null result, so callers only check for null.
            return null;
        }
    }

    private static SRVRecord TryResolveSrv(string baseDomain, SRVService srvService, SRVProtocol srvProtocol, IPAddress[] dnsAddresses)
    {
        // The query name is the service label, the protocol label and the base domain joined by
        // dots.
        string domain = $"{OzA_NiceTypeName.Get(srvService)}.{OzA_NiceTypeName.Get(srvProtocol)}.{baseDomain}";
        OzDNSRequest ozDNSRequest = new OzDNSRequest
        {
            RecursionDesired = true
        };
        ozDNSRequest.AddQuestion(new OzDNSQuestion(domain, DnsType.SRV, DnsClass.IN));
        OzDNSResponse ozDNSResponse = PerformDnsLookup(ozDNSRequest, dnsAddresses);
        if (ozDNSResponse.Answers.Length == 0)
        {
            return null;
        }
        List<SRVRecord> list = ozDNSResponse.Answers.Select((OzDNSAnswer a) => a.Record).OfType<SRVRecord>().ToList();
        // Sort uses SRVRecord.CompareTo, so the first element has the lowest priority and then the
        // lowest weight; FirstOrDefault gives null when no answer parsed as SRV.
        list.Sort();
        return list.FirstOrDefault();
    }

    private static AddressRecord TryResolveAddress(string host, bool ipv6, IPAddress[] dnsAddresses)
    {
        DnsType recordType = ipv6 ? DnsType.AAAANAME : DnsType.ANAME;
        OzDNSRequest ozDNSRequest = new OzDNSRequest
        {
            RecursionDesired = true
        };
        ozDNSRequest.AddQuestion(new OzDNSQuestion(host, recordType, DnsClass.IN));
        OzDNSResponse ozDNSResponse = PerformDnsLookup(ozDNSRequest, dnsAddresses);
        if (ozDNSResponse.Answers.Length == 0)
        {
            return null;
        }
        // OfType keeps only AddressRecord payloads, dropping other kinds and the null Records of
        // unsupported types.
        return ozDNSResponse.Answers.Select((OzDNSAnswer a) => a.Record).OfType<AddressRecord>().FirstOrDefault();
    }

    private static OzDNSResponse PerformDnsLookup(OzDNSRequest request, IPAddress[] dnsAddresses)
    {
        // Servers are tried in list order and the first non-null response wins; null comes back if
        // every server, or an empty list, yields nothing.
        foreach (IPAddress dnsAddress in dnsAddresses)
        {
            OzDNSResponse ozDNSResponse = OzDNSResolver.Lookup(request, dnsAddress);
            if (ozDNSResponse != null)
            {
                return ozDNSResponse;
            }
        }
        return null;
    }

    private static IPAddress[] GetDnsAddresses(IPAddress preferredDnsAddress)
    {
        if (preferredDnsAddress != null)
        {
            return new IPAddress[1] { preferredDnsAddress };
        }
        IOzNetworkInfo ozNetworkInfo = OzNetworkInfoFactory.CreateNetworkInfo();
        if (ozNetworkInfo == null)
        {
            // Without network information, the single fixed fallback address serves as the DNS
            // server.
            return new IPAddress[1] { IPAddress.Parse(FixedAddresses.IPv4) };
        }
        return ozNetworkInfo.GetDnsAddresses().ToArray();
    }
}
