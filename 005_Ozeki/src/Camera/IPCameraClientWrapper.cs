/*
 * Exposes an internal camera client through the public client type by forwarding every member to
 * it. The transport, channels and media manager are read from the wrapped client on each access.
 * Their setters are empty, so assignments through the wrapper have no effect. The wrapped client's
 * Disconnecting event is raised again as the wrapper's own, so the wrapper's subscribers hear
 * about it.
 */
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.Camera
{
    class IPCameraClientWrapper : AbstractIPCameraClient
    {
        protected IInternalIPCameraClient Client
        {
            get;
            private set;
        }

        public IPCameraClientWrapper(IInternalIPCameraClient client) : base()
        {
            Client = client;

            // This handler keeps the wrapper reachable from the wrapped client for as long as the
            // client lives.
            Client.Disconnecting += (sender, e) =>
            {
                OnDisconnecting();
            };
        }

        public override TransportInfo TransportInfo
        {
            get
            {
                return Client.TransportInfo;
            }
            protected set
            {
            }
        }

        public override IAudioReceiver AudioChannel
        {
            get
            {
                return Client.InternalAudioChannel;
            }
            protected set
            {
            }
        }

        public override IVideoReceiver VideoChannel
        {
            get
            {
                return Client.InternalVideoChannel;
            }
            protected set
            {
            }
        }

        public override ServerMediaManager MediaManager
        {
            get
            {
                return Client.MediaManager;
            }
            protected set
            {
            }
        }

        public override void Disconnect()
        {
            Client.Disconnect();
        }

        public override void OnMessageReceived(string message)
        {
            Client.OnMessageReceived(message);
        }

        public override void StartMedia()
        {
            Client.StartMedia();
        }

        public override void StopMedia()
        {
            Client.StopMedia();
        }
    }
}
