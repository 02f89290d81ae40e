namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains all the types of available host addresses of a camera.
    /// </summary>
    public enum CameraNetworkHostType
    {
        /// <summary>
        /// IP version 4 protocol address type.
        /// </summary>
        IPv4,
        /// <summary>
        /// IP version 6 protocol address type.
        /// </summary>
        IPv6,
        /// <summary>
        /// durable name of a device.
        /// </summary>
        DNS
    }
}
