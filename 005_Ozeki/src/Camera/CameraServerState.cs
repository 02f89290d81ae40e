namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains the states of a camera server process. 
    /// </summary>
    public enum CameraServerState
    {
        /// <summary>
        /// Transport registration. This is the user authentication state where a single user is connected. 
        /// </summary>
        TransportRegistration,
        /// <summary>
        /// Start accepting connections. The server is in this state when the listening thread is ready, 
        /// but the client authentication thread isn't yet started.
        /// </summary>
        StartListening,
        /// <summary>
        /// The camera server is started. Every background threads are ready and the communication is enabled. 
        /// </summary>
        Started,
        /// <summary>
        /// The camera server is stopped.
        /// </summary>
        Stopped,
    }
}
