using System.Net.Sockets;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Http service to establish transport between direct IP lines client and provider.
    /// </summary>
    public class DirectIPSourceIdentifier : ISourceIdentifier
    {
        /// <summary>
        /// A request belongs to the line when it arrived on the line's local endpoint. The remote
        /// side is not compared, so any peer sending to that endpoint matches.
        /// </summary>
        public bool Identify(SIPUAInstanceInfo instanceInfo, SIPRequestInfo info)
        {
            if (info.TransportInfo.LocalEndPoint.Equals(instanceInfo.Transport.LocalEndPoint))
                return true;

            return false;
        }
    }
}
