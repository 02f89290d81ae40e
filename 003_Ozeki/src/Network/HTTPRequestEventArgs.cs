/*
 * Carries one received HTTP request to event handlers: the listener context for replying, the
 * decoded message text, the caller's endpoint and a per-request identifier.
 */
using System.Net;

namespace Ozeki.Network;

public class HTTPRequestEventArgs : EventArgs {

    public HttpListenerContext Context { get; set; }

    public string Message { get; set; }

    public IPEndPoint RemoteAddress { get; set; }

    public string RequestId { get; set; }

    public HTTPRequestEventArgs(HttpListenerContext context, string message, IPEndPoint remoteAddress, string requestId) {
        Context = context;
        Message = message;
        RemoteAddress = remoteAddress;
        RequestId = requestId;
    }
}
