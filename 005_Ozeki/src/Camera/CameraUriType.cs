namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains all the types of addresses and Uniform Resource Identifiers supported by cameras.
    /// </summary>
    public enum CameraUriType
    {
        /// <summary>
        /// Internet Protocol addresses consist of 4 bytes numerical labels assigned to each device communicating on a computer network that uses the Internet Protocol for communication.
        /// </summary>
        IP,
        /// <summary>
        /// Hypertext Transfer Protocol a URI either similar to a website URL.
        /// </summary>
        HTTP,
        /// <summary>
        /// Real Time Streaming Protocol requests take the URL form of standard HTTP URLs, with the addition of specifying that the protocol being used is RTSP by using the "rtsp://" protocol identifier instead of "http://".
        /// </summary>
        RTSP
    }
}
