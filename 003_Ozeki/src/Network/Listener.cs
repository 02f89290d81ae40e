/*
 * Wraps an HttpListener that accepts requests one at a time in a self-renewing asynchronous loop.
 * Each request goes to RequestReceived with its decoded body, its remote endpoint and a fresh
 * GUID. Start builds the listener from Prefixes and begins the loop, and Stop clears the running
 * flag so the loop ends. The class never writes or closes a response itself; handlers get the
 * context to do that.
 */
using System.Net;
using System.Text;

namespace Ozeki.Network;

public class Listener
{
    private HttpListener _listener;
    public List<string> Prefixes { get; private set; }
    private object _sync;
    private bool _isRunning;

    public Listener(List<string> prefixes) {
        _sync = new object();
        Prefixes = prefixes;
    }
    public event EventHandler<HTTPRequestEventArgs> RequestReceived;

    private void InitListener() {
        try {
            _listener = new HttpListener();

            foreach (var item in Prefixes) {
                var stringBuilder = new StringBuilder();
                var trimmedAddress = item.Trim();
                if (!trimmedAddress.StartsWith("http://")) {
                    stringBuilder.Append("http://");
                }
                stringBuilder.Append(trimmedAddress);
                if (!trimmedAddress.EndsWith("/")) {
                    stringBuilder.Append("/");
                }
                _listener.Prefixes.Add(stringBuilder.ToString());
            }
        }
        catch (System.Exception) {
        }
    }

    /// <summary>
    /// A new HttpListener is built on every start. If starting throws, the method returns silently
    /// and the loop never begins.
    /// </summary>
    public void Start() {
        lock (_sync) {
            InitListener();
            try {
                _listener.Start();
            }
            catch (System.Exception) {
                return;
            }
            _isRunning = true;
            BeginGetContext();
        }
    }
    
    public void Stop() {
        lock (_sync)
        {
            _isRunning = false;
            try  {
                _listener.Stop();
                _listener.Close();
            }
            catch(System.Exception) {
            }
        }
    }

    private void BeginGetContext() {
        if (!_isRunning) {
            return;
        }
        try{
            _listener.BeginGetContext(ProcessRequest, _listener);
        }
        catch (System.Exception) {
        }
    }

    /// <summary>
    /// The finally block re-arms BeginGetContext even when EndGetContext or the body read fails, so
    /// one bad request does not stop accepting. The next accept is also queued before the handlers
    /// run.
    /// </summary>
    private void ProcessRequest(IAsyncResult result) {
        var requestId = Guid.NewGuid().ToString();
        string messageBody;
        IPEndPoint remoteEndPoint;
        HttpListenerContext context;
        try {
            if (!_listener.IsListening) {
                return;
            }
            context = _listener.EndGetContext(result);
            remoteEndPoint = context.Request.RemoteEndPoint;
            messageBody = GetDecodedData(context.Request);
        }
        catch (System.Exception) {
            return;
        }
        finally {
            BeginGetContext();
        }
        var httpArgs = new HTTPRequestEventArgs(context, messageBody, remoteEndPoint, requestId);
        OnRequestReceived(httpArgs);
    }

    private static string GetDecodedData(HttpListenerRequest request) {
        // GET requests carry their payload in the URL, so "/?a=1&b=2" becomes "a=1&b=2". Other
        // methods yield an empty string unless the content length is known and equals the number
        // of bytes actually read; a missing length reads as -1.
        var rawUrl = request.RawUrl.Trim('/', '?');
        if (request.HttpMethod.Equals("GET")) {
            return rawUrl;
        }
        try {
            var length = request.ContentLength64;
            if (length < 0 || length > int.MaxValue) {
                return string.Empty;
            }
            using (var body = new MemoryStream()) {
                request.InputStream.CopyTo(body);
                if (body.Length != length) {
                    return string.Empty;
                }
                return OzCommonStrings.UrlDecode(Encoding.Default.GetString(body.GetBuffer(), 0, (int)body.Length));
            }
        }
        catch (Exception) {
            return string.Empty;
        }
    }

    private void OnRequestReceived(HTTPRequestEventArgs args) {
        RequestReceived?.Invoke(this, args);
    }
}
