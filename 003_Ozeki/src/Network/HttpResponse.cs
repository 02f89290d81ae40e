/*
 * Immutable snapshot of a completed HTTP exchange: the numeric status code, the status text, the
 * response headers and the body as text, which is null when the body could not be read.
 */
using System.Collections.Specialized;

namespace Ozeki.Network;

public class HttpResponse : EventArgs {
    public string Data { get; private set; }
    public int StatusCode { get; private set; }
    public string StatusDescription { get; private set; }
    public NameValueCollection HttpHeaders { get; private set; }

    public HttpResponse(int statusCode, string statusDescription, NameValueCollection httpHeaders, string data) {
        StatusCode = statusCode;
        StatusDescription = statusDescription;
        HttpHeaders = httpHeaders;
        Data = data;
    }
}
