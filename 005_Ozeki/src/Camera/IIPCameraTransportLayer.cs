/*
 * Connects camera clients to the network: it listens on ports, sends text messages or raw bytes
 * over a given transport, and raises events as clients connect or disconnect.
 */
using System;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Camera;

internal interface IIPCameraTransportLayer
{
    event EventHandler<GenericEventArgs<IInternalIPCameraClient>> ClientConnected;
    event EventHandler<GenericEventArgs<IInternalIPCameraClient>> ClientDisconnected;

    void SendMessage(TransportInfo transport, string message);
    /// <summary>
    /// Sends bytes on the connection (RTP interleaved in it).
    /// </summary>
    void SendData(TransportInfo transport, byte[] data);
    /// <summary>
    /// StopListen takes the same address, port and protocol triple that was passed here.
    /// </summary>
    bool ListenPort(string localAddress, int port, TransportType protocol);
    bool StopListen(string localAddress, int port, TransportType protocol);
}
