using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using Ozeki.Common;
using Timer = System.Timers.Timer;

namespace Ozeki.Network;

/// <summary>
/// Used to resolve the IPEndPoint address of a host.
/// </summary>
public static class IPEndPointResolver {
    private static ConcurrentDictionary<string, IPEndPoint> _resolvedCache;
    private static Timer _cacheTimer;

    /// <summary>
    /// All entries are dropped together 900000 ms (15 minutes) after the last addition. Clearing
    /// stops the timer, and only a new entry starts it again.
    /// </summary>
    static IPEndPointResolver() {
        _resolvedCache = new ConcurrentDictionary<string, IPEndPoint>();
        _cacheTimer = new Timer(900000);
        _cacheTimer.Elapsed += _cacheTimer_Elapsed;
        UseSRVRequest = true;
    }

    /// <summary>
    /// Gets or sets a boolean value which indicates whether to try a SIP SRV request during resolution.
    /// </summary>
    public static bool UseSRVRequest { get; set; }

    /// <summary>
    /// Gets or sets the preferred IP address to use as the target of SIP SRV requests.
    /// </summary>
    public static IPAddress DNSServerForSrvRequest { get; set; }

    public static void FlushDNS() {
        ClearCache();
    }

    private static void _cacheTimer_Elapsed(object sender, ElapsedEventArgs e) {
        ClearCache();
    }

    private static void ClearCache() {
        _cacheTimer.Stop();

        _resolvedCache.Clear();
    }

    /// <summary>
    /// Attempts to parse the provided string as an IP address. If the string is not an IP
    /// address, it uses the system DNS settings to resolve it to an IP address.
    /// </summary>
    /// <param name="host">Either an IP address, domain name, or host name.</param>
    public static IPEndPoint CreateIPEndPoint(string host, bool preferIPv6 = false) {
        var tuple = IPHelper.SplitAddress(host, 0);
        return CreateIPEndPoint(tuple.Item1, tuple.Item2, preferIPv6);
    }

    /// <summary>
    /// Attempts to parse the provided endpoint string as an IP address. If the string is not an IP
    /// address, it uses the system DNS settings to resolve it to an IP address.
    /// </summary>
    /// <param name="host">Either an IP address, domain name, or host name.</param>
    /// <param name="port">The port of the host.</param>
    public static IPEndPoint CreateIPEndPoint(string host, int port, bool preferIPv6 = false) {
        // UDP is the transport used to choose the SRV lookup.
        return CreateIPEndPoint(host, port, TransportType.Udp, preferIPv6);
    }

    /// <summary>
    /// Literal IP addresses return at once and are never cached. A null or empty host gives null,
    /// and so does any resolution error.
    /// </summary>
    public static IPEndPoint CreateIPEndPoint(string host, int port, TransportType transportType, bool preferIPv6 = false) {
        if (string.IsNullOrEmpty(host)) {
            return null;
        }
        if (IPAddress.TryParse(host, out var result)) {
            return new IPEndPoint(result, port);
        }
        // The key separates transport and address family preference, so one host can hold one
        // entry per combination.
        var cacheKey = GetCacheKey($"{host}:{port}", transportType, preferIPv6);
        if (_resolvedCache.ContainsKey(cacheKey)) {
            return _resolvedCache[cacheKey];
        }
        try {
            IPEndPoint ep = null;
            // The SRV lookup comes first, and its endpoint is cached and returned as it is.
            // Otherwise plain DNS is used with the given port.
            if (UseSRVRequest) {
                var service = GetSrvServiceForTransportType(transportType);
                var protocol = GetSrvProtocolForTransportType(transportType);
                ep = SipDomainNameResolver.GetSipServerAddress(host, service, protocol, DNSServerForSrvRequest, preferIPv6);
                if (ep != null) {
                    Cache($"{host}:{port}", transportType, preferIPv6, ep);
                    return ep;
                }
            }
            // With preferIPv6, an IPv6 address is tried first and any family is accepted if none
            // is found. The failed TryParse left result null, which the check below relies on.
            if (preferIPv6) {
                result = Dns.GetHostAddresses(host, AddressFamily.InterNetworkV6).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);
            }
            if (result == null || !preferIPv6) {
                result = Dns.GetHostAddresses(host).FirstOrDefault();
            }
            if (result == null) {
                return null;
            }
            ep = new IPEndPoint(result, port);
            Cache($"{host}:{port}", transportType, preferIPv6, ep);
            return ep;
        }
        catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// The first endpoint stored for a key is kept and later ones are ignored. Each new entry
    /// restarts the 15-minute timer.
    /// </summary>
    private static void Cache(string host, TransportType transportType, bool preferIPv6, IPEndPoint ep) {
        var cacheKey = GetCacheKey(host, transportType, preferIPv6);
        if (_resolvedCache.ContainsKey(cacheKey)) {
            return;
        }
        try {
            _resolvedCache.TryAdd(cacheKey, ep);
        }
        catch (Exception) {
        }
        _cacheTimer.Stop();
        _cacheTimer.Start();
    }

    /// <summary>
    /// Tls maps to the sips service and every other transport to sip.
    /// </summary>
    private static SRVService GetSrvServiceForTransportType(TransportType transportType) {
        switch (transportType) {
            case TransportType.Udp:
            case TransportType.Tcp:
            case TransportType.Wss:
                return SRVService.Sip;

            case TransportType.Tls:
                return SRVService.Sips;
        }
        return SRVService.Sip;
    }

    /// <summary>
    /// Tcp and Tls use TCP, while Udp, Wss and anything else use UDP.
    /// </summary>
    private static SRVProtocol GetSrvProtocolForTransportType(TransportType transportType) {
        switch (transportType) {
            case TransportType.Tcp:
            case TransportType.Tls:
                return SRVProtocol.TCP;

            case TransportType.Udp:
                return SRVProtocol.UDP;
        }
        return SRVProtocol.UDP;
    }

    private static string GetCacheKey(string host, TransportType transportType, bool preferIPv6) {
        return $"{host}|{transportType}|{(preferIPv6 ? "IPv6" : "IPv4")}";
    }
}
