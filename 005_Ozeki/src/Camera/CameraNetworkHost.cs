using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class defines a Camera Network Host object.
    /// This is basically a containier class that stores all the settings of the
    /// network host value of the camera.
    /// </summary>
    public class CameraNetworkHost
    {
        /// <summary>
        /// Returns the DNS name of the host
        /// </summary>
        public string DNSName
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the IP address of the host
        /// </summary>
        public string IPAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the type.        
        /// </summary>
        public CameraNetworkHostType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructs a new instance of this type of object.
        /// </summary>
        /// <param name="dnsName">DNS name of the now used Host type</param>
        /// <param name="ipAddress">IP address of the now used Host type</param>
        /// <param name="type">Type of the Network Host</param>
        public CameraNetworkHost(string dnsName, string ipAddress, CameraNetworkHostType type)
        {
            // Both strings are stored without validation, so either one may be null.
            DNSName = dnsName;
            IPAddress = ipAddress;
            Type = type;
        }        
    }
}
