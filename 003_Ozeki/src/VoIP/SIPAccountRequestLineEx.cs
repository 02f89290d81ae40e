using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public  static class SIPAccountRequestLineEx
    {
        /// <summary>
        /// Leaves the port off when it was not given explicitly or equals the transport default.
        /// Example: host pbx with port 5060 over a transport whose default is 5060 gives pbx.
        /// </summary>
        public static string GetSIPHostPort(this SIPAccount sipAccount,TransportType transportType)
        {
           int defaultPort =  transportType.GetDefaultPort();
           if(!sipAccount.PortSet)
               return sipAccount.DomainServerHost;
           if (sipAccount.DomainServerPort == defaultPort)
               return sipAccount.DomainServerHost;
           return string.Format("{0}:{1}",sipAccount.DomainServerHost, sipAccount.DomainServerPort);
        }

        public static SIPAddress AsSIPAddress(this SIPAccount acc, TransportType transportType)
        {
            string hostport = acc.GetSIPHostPort(transportType);
            return new SIPAddress(AddrSpecType.Sip, acc.DisplayName, acc.UserName, hostport);
        }

        /// <summary>
        /// Get destination address and port used to connect to SIP server of SIP provider
        /// Outbound address is in the form of [host]:[port]. 
        /// If SIP proxy is available then the proxy will be used as the destination otherwise the the DomainServer will be used.
        /// </summary>
        public static Endpoint GetOutboundAddress(this SIPAccount sipAccount, TransportType transportType)
        {
            int defaultPort = transportType.GetDefaultPort();
            if(!string.IsNullOrEmpty(sipAccount.OutboundProxy))
            {
                // Outbound proxy is set
                OzTuple<string, int> info = IPHelper.SplitAddress(sipAccount.OutboundProxy);
                int proxyPort = info.Item2 != 0 ? info.Item2 : defaultPort;
                return new Endpoint(info.Item1, transportType, proxyPort);
            }

            // Outbound proxy is not set, so the defaults will be used
            int serverPort = defaultPort; // Default
            
            // The port configured on the account is used only when PortSet is true; otherwise the
            // transport default applies.
            if (sipAccount.PortSet)
                serverPort = sipAccount.DomainServerPort; 
            
            return new Endpoint(sipAccount.DomainServerHost, transportType, serverPort);
        }

        /// <summary>
        /// Resolves the outbound address, which is the proxy when one is set, to an IPEndPoint,
        /// with preferIPv6 steering the choice of address family.
        /// </summary>
        public static IPEndPoint GetRemoteEndPoint(this SIPAccount sipAccount, TransportType transportType, bool preferIPv6)
        {
            Endpoint ep = sipAccount.GetOutboundAddress(transportType);
            return IPEndPointResolver.CreateIPEndPoint(ep.Address, ep.Port, transportType, preferIPv6);
        }

        public static AuthInfo GetAuthInfo(this SIPAccount sipAccount)
        {
            return new AuthInfo(sipAccount.RegisterName, sipAccount.RegisterPassword);
        }
    }
}
