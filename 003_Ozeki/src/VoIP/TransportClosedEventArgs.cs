using System;
using System.Net.Sockets;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains event data associated with transport closed event, provides information about transport properties.
    /// </summary>
    public class TransportClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Address family for the closed transport.
        /// </summary>
        public AddressFamily AddressFamily { get; set; }
        /// <summary>
        /// Local IP address for the closed transport.
        /// </summary>
        public string LocalAddress { get; set; }
        /// <summary>
        /// Local port for the closed transport.
        /// </summary>
        public int LocalPort { get; set; }
        /// <summary>
        /// Remote IP address for the closed transport.
        /// </summary>
        public string RemoteAddress { get; set; }
        /// <summary>
        /// Remote port for the closed transport.
        /// </summary>
        public int RemotePort { get; set; }
        /// <summary>
        /// Protocol for the closed transport.
        /// </summary>
        public Network.TransportType Protocol { get; set; }
        /// <summary>
        /// SIPMessage associated with the closed transport.
        /// </summary>
        public SIPMessage SIPMessage { get; set; }
    }
}
