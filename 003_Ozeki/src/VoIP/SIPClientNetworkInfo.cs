using System;
using System.Net;
using Ozeki.Network;

namespace Ozeki.VoIP;

    /// <summary>
    /// Network information which is required by a user agent instance.
    /// </summary>
    public class SIPClientNetworkInfo : EventArgs
    {
        /// <summary>
        /// The local network address that are attached to the network interface
        /// where the outgoing packets should be sent to. 
        /// </summary>        
        public string LocalAddress
        {
            get;
            internal set;
        }

        /// <summary>
        /// Protocol of the network interface. 
        /// </summary>        
        public TransportType TransportType 
        {
            get;
            private set;
        }

        /// <summary>
        /// The public network endpoint. One for each SIP Request, could be updated. 
        /// </summary>        
        public IPEndPoint PublicEndPoint
        {
            get;
            internal set;
        }

        public SIPClientNetworkInfo()
        {
        }

        public SIPClientNetworkInfo(string localAddress, TransportType transportType)
        {
            this.LocalAddress = localAddress;
            this.TransportType = transportType;
        }

        /// <summary>
        /// LocalAddress is null when the transport has no local endpoint.
        /// </summary>
        public SIPClientNetworkInfo(TransportInfo transportInfo, IPEndPoint publicEndPoint)
        {
            this.LocalAddress = transportInfo.LocalEndPoint != null ? transportInfo.LocalEndPoint.Address.ToString() : null;
            this.PublicEndPoint = publicEndPoint;
            this.TransportType = transportInfo.Protocol;
        }
    }
