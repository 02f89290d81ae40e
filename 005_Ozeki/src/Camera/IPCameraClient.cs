/*
 * Represents one server-side RTSP client connection. It creates the media session for the client's
 * transport and wraps it in audio and video receivers that serve as the internal channels. Every
 * incoming RTSP message goes to the client's own message handler.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.Camera
{
    class IPCameraClient : AbstractIPCameraClient
    {
        readonly RtspMessageHandler _rtspMessageHandler;

        IPCameraServerAudioReceiver _internalAudioReceiver;

        IPCameraServerVideoReceiver _internalVideoReceiver;

        public IPCameraClient(DependencyContainer container, TransportInfo info)
        {
            TransportInfo = info;      
            MediaManager = new ServerMediaManager(container, info);
            MediaManager.Create();

            _internalAudioReceiver = new IPCameraServerAudioReceiver(MediaManager.MediaSession);
            _internalVideoReceiver = new IPCameraServerVideoReceiver(MediaManager.MediaSession);

            InternalAudioChannel = _internalAudioReceiver;
            InternalVideoChannel = _internalVideoReceiver;

            // The handler receives this client, whose transport, media manager and channels are
            // already set at this point.
            _rtspMessageHandler = new RtspMessageHandler(container, this);
        }

        public override void OnMessageReceived(string message)
        {
            _rtspMessageHandler.OnMessageReceived(TransportInfo, message);
        }

        /// <summary>
        /// Only raises the Disconnecting event; this method stops no media.
        /// </summary>
        public override void Disconnect()
        {
            OnDisconnecting();
        }

        public override void StartMedia()
        {
            _internalAudioReceiver.Start();  
            _internalVideoReceiver.Start();
        }

        public override void StopMedia()
        {
            _internalAudioReceiver.Stop();
            _internalVideoReceiver.Stop();
        }
    }
}
