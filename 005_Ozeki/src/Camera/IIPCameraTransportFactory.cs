/*
 * Opens and closes listening ports keyed by local address, port and transport type, raises events
 * as transports connect or disconnect, and lets a single transport be removed.
 */
using System;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Camera;

internal interface IIPCameraTransportFactory
{
    event EventHandler<GenericEventArgs<ITransport>> TransportConnected;
    event EventHandler<GenericEventArgs<ITransport>> TransportDisconnected;

    bool ListenPort(string localAddress, int port, TransportType transportType);
    bool UnsubscribeListenPort(string localAddress, int port, TransportType transportType);
    void RemoveTransport(ITransport transport);
}
