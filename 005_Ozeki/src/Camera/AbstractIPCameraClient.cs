/*
 * Abstract base for camera clients: it holds transport info, media manager and paired internal and
 * public audio/video channels that only subclasses assign, and leaves disconnecting, message
 * handling and media start/stop to subclasses.
 */
using System;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.Camera
{
    internal abstract class AbstractIPCameraClient : IInternalIPCameraClient, ICameraClient
    {
        public event EventHandler Disconnecting;

        public virtual TransportInfo TransportInfo { get; protected set; }

        /// <summary>
        /// CameraServer connects its audio sender and video forwarder to these internal channels,
        /// not to the virtual public ones.
        /// </summary>
        public IAudioReceiver InternalAudioChannel { get; protected set; }

        public IVideoReceiver InternalVideoChannel { get; protected set; }

        public virtual IAudioReceiver AudioChannel { get; protected set; }

        public virtual IVideoReceiver VideoChannel { get; protected set; }

        public virtual ServerMediaManager MediaManager { get; protected set; }

        public abstract void Disconnect();

        public abstract void OnMessageReceived(string message);

        public abstract void StartMedia();

        public abstract void StopMedia();

        /// <summary>
        /// Subclasses call this to raise Disconnecting; with no subscribers it does nothing.
        /// </summary>
        protected void OnDisconnecting()
        {
            Disconnecting?.Invoke(this, EventArgs.Empty);
        }
    }
}
