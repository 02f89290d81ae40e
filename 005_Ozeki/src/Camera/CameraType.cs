namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class for the types of supported camera media communication
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// Universal Serial Bus camera. A standart plug and play connection type camera.
        /// </summary>
        USB,
        /// <summary>
        /// An Internet Protocol camera connection type.
        /// </summary>
        IP,
        /// <summary>
        /// Real Time Streaming Protocol connection type. A network control protocol designed for use in entertainment and communications systems.
        /// </summary>
        RTSP
    }
}
