/*
 * Sends one HTTP GET or POST request, either blocking through Send or through SendAsync, which
 * chains Begin/End callbacks on the thread pool. Both paths first build a fresh HttpWebRequest
 * from the public properties, so those must be set before sending. The blocking path stores the
 * reply in Response, while the asynchronous path reports only through AsyncResponseReceived or
 * AsyncSendError. Failures are mapped to an HttpSendStatus by CreateFailedSendResult, and
 * AsyncSendError is raised for failures in both modes.
 */
using System.Net;
using System.Net.Cache;

namespace Ozeki.Network;

public class HttpRequest {
    private HttpWebRequest _webRequest;
    private bool _timedOut;
    private object _sync;
    public string Uri { get; private set; }
    public string ContentType { get; set; }
    public HttpMethodType MethodType { get; set; }
    public byte[] Data { get; set; }
    public int TimeoutInterval { get; set; }
    public bool Pending { get; private set; }
    public string QueryString { get; set; }
    public string Accept { get; set; }
   
    public HttpResponse Response { get; private set; }
    public NetworkCredential BasicAuthentication { get; set; }

    /// <summary>
    /// The timeout argument is in seconds and is stored in milliseconds, so 5 becomes 5000, and 0
    /// is replaced by 3000.
    /// </summary>
    public HttpRequest(string uri, int timeout) {
        Uri = uri;
        MethodType = HttpMethodType.POST;
        ContentType = HttpContentTypesEx.AsString(ContentTypes.WWWFormUrlencoded);
        TimeoutInterval = timeout*1000;
        if (TimeoutInterval == 0) {
            TimeoutInterval = 3000;
        }
        _sync = new object();
    }

    private bool CreateWebRequest() {
        string requestUri = Uri;
        // For GET the query string is joined with the right separator: with QueryString "x=1",
        // "svc" becomes "svc?x=1", "svc?b=2" becomes "svc?b=2&x=1", and "svc?" becomes "svc?x=1".
        // POST ignores QueryString.
        if (MethodType == HttpMethodType.GET) {
            if (Uri.EndsWith("?")) {
                requestUri = Uri + QueryString;
            }
            else if (Uri.Contains("?")) {
                requestUri = Uri + "&" + QueryString;
            }
            else {
                requestUri = Uri + "?" + QueryString;
            }
        }
        try {
            // A malformed URI, or a scheme that does not produce an HttpWebRequest, throws here
            // and the callers report it as InvalidURI.
            _webRequest = (HttpWebRequest) WebRequest.Create(requestUri);
        }
        catch (Exception) {
            return false;
        }
        _webRequest.Method = MethodType == HttpMethodType.POST ? "POST" : "GET";
        _webRequest.ContentType = ContentType;
        // For POST, Data must be set, because its length is read here and its bytes are written
        // later.
        _webRequest.ContentLength = MethodType == HttpMethodType.GET ? 0 : Data.Length;
        _webRequest.Timeout = TimeoutInterval;
        _webRequest.Proxy = null;
        _webRequest.KeepAlive = false;
        _webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
        _webRequest.ProtocolVersion = HttpVersion.Version10;
        if (!string.IsNullOrEmpty(Accept)) {
            _webRequest.Accept = Accept;
        }

        if (BasicAuthentication != null) {
            _webRequest.Credentials = BasicAuthentication;
            _webRequest.PreAuthenticate = true;
        }

        return true;
    }

    /// <summary>
    /// Blocks until the response arrives or TimeoutInterval elapses. An invalid URI returns
    /// InvalidURI without raising AsyncSendError; other failures abort the request, raise
    /// AsyncSendError and return the same result.
    /// </summary>
    public HttpSendResult Send() {
        if (!CreateWebRequest()) {
            return new HttpSendResult(HttpSendStatus.InvalidURI);
        }
        try {
            //step 1. send request
            if (MethodType == HttpMethodType.POST) {
                using (Stream stream = _webRequest.GetRequestStream()) {
                    stream.Write(Data, 0, Data.Length);
                }
            }
            //step 2. receive response
            using (WebResponse response = _webRequest.GetResponse()) {
                // Response is replaced only when the reply is an HTTP response; otherwise it keeps
                // its previous value and OK is still returned.
                if (response is HttpWebResponse webResponse) {
                    Response = CreateResponse(webResponse);
                }
            }

            return new HttpSendResult(HttpSendStatus.OK);
        }
        catch (Exception ex) {
            _webRequest.Abort();
            HttpSendResult status = CreateFailedSendResult(ex);
            OnSendErrorOccurred(status);
            return status;
        }
    }

    /// <summary>
    /// Returns false only when the request could not be started. When it returns true, the outcome
    /// arrives later on a thread-pool thread. POST first obtains the request stream and writes the
    /// body in GetRequestStreamCallback, while GET goes straight to the response.
    /// </summary>
    public bool SendAsync() {
        if (!CreateWebRequest()) {
            OnSendErrorOccurred(new HttpSendResult(HttpSendStatus.InvalidURI));
            return false;
        }
        try {
            //step 1. send request
            if (MethodType == HttpMethodType.POST) {
                _webRequest.BeginGetRequestStream(GetRequestStreamCallback, null);
            }
            else {
                IAsyncResult result = _webRequest.BeginGetResponse(GetResponseCallback, null);
                // HttpWebRequest.Timeout does not govern the Begin/End calls, so a one-shot wait
                // on the operation's handle calls TimeoutCallback if the response has not
                // completed within TimeoutInterval.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, TimeoutCallback, _webRequest, TimeoutInterval, true);
            }
        }
        catch (Exception ex) {
            HttpSendResult status = CreateFailedSendResult(ex);
            _webRequest.Abort();
            OnSendErrorOccurred(status);
            return false;
        }
        return true;
    }

    private void GetRequestStreamCallback(IAsyncResult asynchronousResult) {
        try {
            using (Stream postStream = _webRequest.EndGetRequestStream(asynchronousResult)) {
                postStream.Write(Data, 0, Data.Length);
            }
        }
        catch (Exception ex) {
            HttpSendResult status = CreateFailedSendResult(ex);
            _webRequest.Abort();
            OnSendErrorOccurred(status);
            return;
        }
        // The timeout wait starts only after the body is written, so the time spent obtaining the
        // request stream is not counted.
        IAsyncResult result = _webRequest.BeginGetResponse(GetResponseCallback, null);
        ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, TimeoutCallback, _webRequest, TimeoutInterval, true);
    }

    private void GetResponseCallback(IAsyncResult asyncResult) {
        HttpResponse response;
        try {
            using (HttpWebResponse webResponse = (HttpWebResponse) _webRequest.EndGetResponse(asyncResult)) {
                response = CreateResponse(webResponse);
            }
        }
        catch (Exception ex) {
            HttpSendResult status = CreateFailedSendResult(ex);
            _webRequest.Abort();
            OnSendErrorOccurred(status);
            return;
        }
        OnResponseReceived(response);
    }

    /// <summary>
    /// A false timedOut means the response finished first. Otherwise the flag is set before Abort,
    /// so that the failure then thrown in GetResponseCallback is classified as Timeout.
    /// </summary>
    private void TimeoutCallback(object state, bool timedOut) {
        if (!timedOut) {
            return;
        }
        _timedOut = true;
        _webRequest?.Abort();
    }

    /// <summary>
    /// The checks run in order. Connection failures and protocol errors such as a 404 keep their
    /// own status even after a timeout, a cancelled request is always reported as Timeout, and
    /// non-web exceptions become Error.
    /// </summary>
    private HttpSendResult CreateFailedSendResult(Exception ex) {
        if (!(ex is WebException webException)) {
            return new HttpSendResult(HttpSendStatus.Error, ex.Message);
        }
        WebExceptionStatus status = webException.Status;
        string message = ex.Message;
        if (status == WebExceptionStatus.ConnectFailure || status == WebExceptionStatus.ConnectionClosed) {
            return new HttpSendResult(HttpSendStatus.ConnectionFailure, message);
        }
        if (status == WebExceptionStatus.Pending) {
            return new HttpSendResult(HttpSendStatus.Pending, message);
        }
        if (status == WebExceptionStatus.ProtocolError) {
            return new HttpSendResult(HttpSendStatus.ProtocolError, message);
        }
        if (status == WebExceptionStatus.Timeout || _timedOut || status == WebExceptionStatus.RequestCanceled) {
            return new HttpSendResult(HttpSendStatus.Timeout, message);
        }
        return new HttpSendResult(HttpSendStatus.Error, message);
    }

    /// <summary>
    /// Reads the whole body as text. A failed read is swallowed and leaves the data null, but the
    /// status code, description and headers are still returned.
    /// </summary>
    private HttpResponse CreateResponse(HttpWebResponse webResponse) {
        string responseString = null;
        Stream stream = null;
        try {
            stream = webResponse.GetResponseStream();
            if (stream != null) {
                using (StreamReader sr = new StreamReader(stream)) {
                    responseString = sr.ReadToEnd();
                }
            }
        }
        catch (Exception) {
        }
        finally {
            stream?.Close();
        }
        return new HttpResponse((int) webResponse.StatusCode, webResponse.StatusDescription, webResponse.Headers, responseString);
    }

    /// <summary>
    /// Handlers run on the thread that completed the operation, which is a thread-pool thread in
    /// the asynchronous path.
    /// </summary>
    protected void OnResponseReceived(HttpResponse response) {
        AsyncResponseReceived?.Invoke(this, response);
    }

    protected void OnSendErrorOccurred(HttpSendResult result) {
        AsyncSendError?.Invoke(this, result);
    }

    public event EventHandler<HttpSendResult> AsyncSendError;
    public event EventHandler<HttpResponse> AsyncResponseReceived;
}
