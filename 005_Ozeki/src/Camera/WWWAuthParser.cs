/*
 * Parses a WWW-Authenticate value. It reads a scheme token, then comma-separated name=value pairs,
 * and collects the pairs into one AuthSpec. Only Digest and Basic, matched case-insensitively, are
 * accepted; other schemes give null. For example, Digest realm="cam", nonce="ab12" gives a Digest
 * spec with two parameters.
 */
using System.Net;

namespace Ozeki.Camera
{
    internal class WWWAuthParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string? schemeString = PToken();

            if (string.IsNullOrEmpty(schemeString))
            {
                return null;
            }

            AuthenticationSchemes scheme = GetScheme(schemeString!);

            if (scheme == AuthenticationSchemes.None)
            {
                return null;
            }

            SkipSpaces();
            WWWAuthenticateHeader header = new WWWAuthenticateHeader();

            AuthSpec authSpec = new AuthSpec(scheme);
            NameValueParser parser = new NameValueParser('=');

            while (true)
            {
                // Reading stops when nothing is left before the next comma or the end.
                string? param = PUntil(',');

                if (string.IsNullOrEmpty(param))
                {
                    break;
                }

                GenericRtspHeader? genericHeader = parser.Parse(param);

                if (genericHeader != null)
                {
                    authSpec.AddParam(new AuthParam(genericHeader.Name, genericHeader.Value));
                    // The comma and following spaces are consumed only after a pair parses.
                    PChar(',');
                    SkipSpaces();
                }
            }

            header.AddSpec(authSpec);

            return header;
        }

        /// <summary>
        /// Upper-casing the scheme makes "digest", "Digest" and "DIGEST" all match.
        /// </summary>
        private AuthenticationSchemes GetScheme(string scheme)
        {
            switch (scheme.ToUpper())
            {
                case "DIGEST":
                    return AuthenticationSchemes.Digest;
                case "BASIC":
                    return AuthenticationSchemes.Basic;
                default:
                    return AuthenticationSchemes.None;
            }
        }
    }
}
