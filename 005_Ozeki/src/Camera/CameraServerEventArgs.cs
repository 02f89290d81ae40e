using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Argument buffer for camera server events concerning a single client.
    /// </summary>
    public class CameraServerArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="ICameraClient"/> instance. 
        /// </summary>
        public ICameraClient Client
        {
            get;
            // Set only by the constructor, so handlers cannot swap the client while the event is
            // dispatched.
            private set;
        }

        /// <summary>
        /// <see cref="CameraServerArgs"/> constructor.
        /// </summary>
        /// <param name="client"><see cref="ICameraClient"/> parameter.</param>
        public CameraServerArgs(ICameraClient client)
        {
            Client = client;
        }
    }

    /// <summary>
    /// Argument buffer for camera server connection events.
    /// </summary>
    public class CameraServerConnectionArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="ICameraClient"/> instance. 
        /// </summary>
        public ICameraClient Client
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the camera server instance.
        /// </summary>
        public CameraServer Server
        {
            get;
            private set;
        }

        /// <summary>
        /// <see cref="CameraServerConnectionArgs"/> constructor.
        /// </summary>
        /// <param name="server"><see cref="CameraServer"/> parameter.</param>
        /// <param name="client"><see cref="ICameraClient"/> parameter.</param>
        public CameraServerConnectionArgs(CameraServer server, ICameraClient client = null)
        {
            // Client defaults to null, so handlers of connection events must allow for args that
            // carry only the server.
            Server = server;
            Client = client;
        }
    }

    /// <summary>
    /// Argument buffer for camera server state change events.
    /// </summary>
    public class CameraServerStateChangedArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="CameraServerState"/> value. 
        /// </summary>
        public CameraServerState State
        {
            get;
            private set;
        }

        /// <summary>
        /// <see cref="CameraServerStateChangedArgs"/> constructor.
        /// </summary>
        /// <param name="state"><see cref="CameraServerState"/> parameter.</param>
        public CameraServerStateChangedArgs(CameraServerState state)
        {
            // The state is fixed at construction, so every handler of one event sees the same
            // value.
            State = state;
        }
    }
}
