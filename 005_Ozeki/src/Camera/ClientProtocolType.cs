using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class of the types of Internet Protocols used for listeting on camera events.
    /// </summary>
    public enum ClientProtocolType
    {
        /// <summary>
        /// Using the TCP protocol internet connection to send packets. 
        /// Packets are buffered locally and sent periodically (100ms) to the client using one ip and port. 
        /// Using this connection type only one player can use the same transfer ip and port.
        /// </summary>
        Tcp = 6,
        /// <summary>
        /// Obsolete property, you can use @Ozeki.Camera.ClientProtocolType.Tcp instead.
        /// </summary>
        Reliable = 6,
        /// <summary>
        /// Using the UDP protocol through the internet connection to send packets.
        /// Packets are buffered locally and sent periodically (100ms) to the client using one ip and port. 
        /// Using this connection type only one player can use the same transfer ip and port.
        /// </summary>
        Udp = 17,
        /// <summary>
        /// Obsolete property, you can use @Ozeki.Camera.ClientProtocolType.Udp instead.
        /// </summary>
        Unreliable = 17,
        /// <summary>
        /// Using the HTTP protocol internet connection to send packets. 
        /// Packets are buffered locally and sent periodically (100ms) to the client using one ip and port. 
        /// Using this connection type only one player can use the same transfer ip and port.
        /// </summary>
        Http = 2,
        /// <summary>
        /// Using a secure connection to send packets.
        /// Packets are buffered locally and sent periodically (100ms) to the client using one ip and port. 
        /// Using this connection type only one player can use the same transfer ip and port.
        /// </summary>
        Secure = 4
    }
}
