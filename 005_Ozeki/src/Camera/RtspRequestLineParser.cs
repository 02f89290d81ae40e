using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// Parses "METHOD uri RTSP/x.y"; any missing part yields null so the caller can try the
    /// response form.
    /// </summary>
    internal class RtspRequestLineParser : LLParser<RtspRequestLine>
    {
        protected override RtspRequestLine ParseFunction()
        {
            SkipSpaces();
            string methodString = PToken();

            if (string.IsNullOrEmpty(methodString))
            {
                return null;
            }

            RtspMethod method = RtspMethodEx.AsRtspMethod(methodString);

            SkipSpaces();
            string request = PWord();

            if (string.IsNullOrEmpty(request))
            {
                return null;
            }

            SkipSpaces();
            // The version must be the remainder of the line, which VersionParser reads from its
            // start.
            VersionHeader version = new VersionParser().Parse(Rest);

            if (version == null)
            {
                return null;
            }

            return new RtspRequestLine(method, request, version.VersionString);
        }
    }
}
