// Stands in for the host program: the string helpers the network library (003) calls.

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

        /// <summary>
        /// A random text of lower-case letters and digits (16 unless a length is given).
        /// </summary>
        public static string RandomString(int length = 16)
        {
            const string letters = "abcdefghijklmnopqrstuvwxyz0123456789";
            char[] text = new char[length];
            for (int i = 0; i < text.Length; i++)
            {
                text[i] = letters[System.Security.Cryptography.RandomNumberGenerator.GetInt32(letters.Length)];
            }
            return new string(text);
        }
    }
}
