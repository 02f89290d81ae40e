// Stands in for the host program's HTTP side as far as the apps reach it: a request context (raw URL,
// POST body, redirect), the URL-rewriter filter that asks each registered rewriter in turn, request
// parameter parsing, URL encoding and type lookup by name. Plain: no HTTP server is run.

using System.Net;
using System.Reflection;
using System.Web;

namespace Ozeki
{
    /// <summary>
    /// An HTTP request.
    /// </summary>
    public partial class OzHttpListenerRequest
    {
        /// <summary>The path and query as the browser sent them.</summary>
        public string RawUrl { get; set; }

        /// <summary>The form-encoded POST body (empty for a GET).</summary>
        public string Body { get; set; } = "";
    }

    /// <summary>
    /// The answer to an HTTP request.
    /// </summary>
    public partial class OzHttpListenerResponse
    {
        /// <summary>The URL the browser was redirected to, or null.</summary>
        public string RedirectLocation { get; private set; }

        /// <summary>
        /// Redirects the browser to the URL.
        /// </summary>
        public void Redirect(string url)
        {
            RedirectLocation = url;
        }
    }

    /// <summary>
    /// One HTTP request with its answer.
    /// </summary>
    public partial interface IOzHttpListenerContext
    {
        /// <summary>The request.</summary>
        OzHttpListenerRequest Request { get; }

        /// <summary>The answer.</summary>
        OzHttpListenerResponse Response { get; }
    }

    /// <summary>
    /// One HTTP request with its answer.
    /// </summary>
    public partial class OzHttpListenerContext : IOzHttpListenerContext
    {
        /// <summary>The request.</summary>
        public OzHttpListenerRequest Request { get; } = new OzHttpListenerRequest();

        /// <summary>The answer.</summary>
        public OzHttpListenerResponse Response { get; } = new OzHttpListenerResponse();

        /// <summary>
        /// Creates the context of a request for the raw URL with that POST body.
        /// </summary>
        public OzHttpListenerContext(string rawUrl, string body = "")
        {
            Request.RawUrl = rawUrl;
            Request.Body = body ?? "";
        }
    }

    /// <summary>
    /// The request filter that rewrites URLs before the pages see them.
    /// </summary>
    public partial class OzHttpRequestFilterURLRewriter
    {
        private readonly List<Func<IOzHttpListenerContext, string>> _rewriters = new List<Func<IOzHttpListenerContext, string>>();

        /// <summary>The URL rewriter of the host.</summary>
        public static OzHttpRequestFilterURLRewriter Instance { get; } = new OzHttpRequestFilterURLRewriter();

        /// <summary>
        /// Adds a rewriter; it returns the new URL, or null to leave the request to the others.
        /// </summary>
        public void AddRewriter(Func<IOzHttpListenerContext, string> rewriter)
        {
            lock (_rewriters)
            {
                if (!_rewriters.Contains(rewriter))
                {
                    _rewriters.Add(rewriter);
                }
            }
        }

        /// <summary>
        /// The URL the first rewriter gives for the request, or null when none rewrites it.
        /// </summary>
        public string Rewrite(IOzHttpListenerContext context)
        {
            List<Func<IOzHttpListenerContext, string>> rewriters;
            lock (_rewriters)
            {
                rewriters = new List<Func<IOzHttpListenerContext, string>>(_rewriters);
            }
            return rewriters.Select(r => r(context)).FirstOrDefault(url => url != null);
        }
    }

    /// <summary>
    /// The host's request handling.
    /// </summary>
    public static partial class OzHttpRequestQueue
    {
        /// <summary>
        /// The parameters of the request: those of the query, then those of the POST body.
        /// </summary>
        public static Dictionary<string, string> ProcessRequestParams(IOzHttpListenerContext context)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string url = context.Request.RawUrl ?? "";
            int q = url.IndexOf('?');
            foreach (string part in new[] { q < 0 ? "" : url.Substring(q + 1), context.Request.Body ?? "" })
            {
                var values = HttpUtility.ParseQueryString(part);
                foreach (string key in values.AllKeys.Where(k => k != null))
                {
                    result[key] = values[key];
                }
            }
            return result;
        }
    }

    /// <summary>
    /// URL encoding of the host.
    /// </summary>
    public static partial class OzHttpUtility
    {
        /// <summary>Encodes the text for a URL (a space becomes "+").</summary>
        public static string UrlEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }

        /// <summary>Decodes URL-encoded text.</summary>
        public static string UrlDecode(string text)
        {
            return WebUtility.UrlDecode(text);
        }
    }

    /// <summary>
    /// Reflection helpers of the host.
    /// </summary>
    public static partial class OzReflection
    {
        /// <summary>
        /// The loaded type of that name (in namespace Ozeki, or a full name), or null.
        /// </summary>
        public static Type FindTypeByName(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Ozeki." + name, false) ?? a.GetType(name, false))
                .FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// The attribute of that kind on the type (or a base type), or null.
        /// </summary>
        public static T GetCustomAttribute<T>(Type type) where T : Attribute
        {
            return type.GetCustomAttribute<T>(true);
        }
    }
}
