using System;
using System.Linq;
using Ozeki.VoIP;
using System.Net.Sockets;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.Camera
{
    /// <summary>
    /// Represents a client connected to the Camera Server.
    /// </summary>
    public interface ICameraClient
    {
        /// <summary>
        /// Gets the client's transport information, including the IP address and port the client is connected to.
        /// </summary>
        Ozeki.Network.TransportInfo TransportInfo { get; }

        /// <summary>
        /// Returns an object implementing the @Ozeki.Media.IAudioReceiver interface to which the audio source can be connected to play audio to the client.
        /// </summary>
        [Obsolete("Deprecated, use the ConnectClientToAudioStream() DisconnectClientFromAudioStream() methods of the CameraServer instead.", true)]
        IAudioReceiver AudioChannel { get; }

        /// <summary>
        /// Returns an object implementing the @Ozeki.Media.IVideoReceiver interface to which the video source can be connected to play video to the client.
        /// </summary>
        [Obsolete("Deprecated, use the ConnectClientToVideoStream() DisconnectClientFromVideoStream() methods of the Cameraserver instead.", true)]
        IVideoReceiver VideoChannel { get; }

        /// <summary>
        /// Disconnect client from server.
        /// </summary>
        void Disconnect();
    }
}
