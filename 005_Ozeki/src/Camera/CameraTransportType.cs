namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains the types of the supported transport layer in camera media communication. 
    /// </summary>
    public enum CameraTransportType
    {
        /// <summary>
        /// Communciation is based on using User Datagram Protocol.
        /// </summary>
        UDP,
        /// <summary>
        /// Communication is based on using the Transmission Control Protocol.
        /// </summary>
        TCP
    }
}
