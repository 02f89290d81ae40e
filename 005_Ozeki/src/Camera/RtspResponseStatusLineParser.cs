/*
 * Parses a status line such as "RTSP/1.0 200 OK" into its version and status code. It returns null
 * for a missing or malformed version, a non-integer code, or a code that AsRtspStatusCode maps to
 * Invalid. Text after the code, such as the reason phrase, is not read or stored.
 */
using Ozeki.Common;

namespace Ozeki.Camera
{
    internal class RtspResponseStatusLineParser : LLParser<RtspResponseStatusLine>
    {
        protected override RtspResponseStatusLine ParseFunction()
        {
            VersionParser parser = new VersionParser();
            string versionString = PWord();

            if (string.IsNullOrEmpty(versionString))
            {
                return null;
            }

            VersionHeader version = parser.Parse(versionString);

            if (version == null)
            {
                return null;
            }

            SkipSpaces();

            int? statusCode = PInt();

            if (!statusCode.HasValue)
            {
                return null;
            }

            RtspStatusCode rtspStatusCode = RtspStatusCodeEx.AsRtspStatusCode(statusCode.Value);

            if (rtspStatusCode == RtspStatusCode.Invalid)
            {
                return null;
            }

            SkipSpaces();

            return new RtspResponseStatusLine(version.VersionString, rtspStatusCode);
        }
    }
}
