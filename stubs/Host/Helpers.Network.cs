// Stands in for the host program: the string helper the network library (003) calls.

using System.Net;

namespace Ozeki
{
    /// <summary>
    /// String helpers of the host.
    /// </summary>
    public static partial class OzCommonStrings
    {
        /// <summary>
        /// Decodes a URL-encoded text ('+' as space, %XX escapes).
        /// </summary>
        public static string UrlDecode(string text)
        {
            return WebUtility.UrlDecode(text);
        }
    }
}
