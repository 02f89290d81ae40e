// Stands in for the host program's string helpers that the SMS gateway uses.

using System.Net;

namespace Ozeki
{
    public static partial class OzCommonStrings
    {
        /// <summary>Encodes the text for a URL (a space becomes "+").</summary>
        public static string UrlEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }

        /// <summary>
        /// The text with the first occurrence of find replaced (the text itself when find is absent).
        /// </summary>
        public static string ReplaceFirst(string text, string find, string replace)
        {
            int i = text.IndexOf(find, StringComparison.Ordinal);
            return i < 0 ? text : text.Substring(0, i) + replace + text.Substring(i + find.Length);
        }
    }
}
