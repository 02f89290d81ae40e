namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains all the communication protocols for camera configuration and control.
    /// </summary>
    public enum CameraProtocolType
    {
        /// <summary>
        /// Hypertext Transfer Protocol. An application protocol for distributed, collaborative, hypermedia information systems.
        /// </summary>
        HTTP = 10,
        /// <summary>
        /// Hypertext Transfer Protocol Secure. A communications protocol for secure communication over a computer network.
        /// </summary>
        HTTPS = 20,
        /// <summary>
        /// Real Time Streaming Protocol (TCP). A network control protocol designed for use in entertainment and communications systems.
        /// </summary>
        RTSP = 30
    }
}
