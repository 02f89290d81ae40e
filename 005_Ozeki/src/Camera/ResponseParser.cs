/*
 * Reads one line, parses it as a status line and wraps it in an RtspResponse that has no headers
 * yet.
 */
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class deserializes an RTSP response.
    /// </summary>
    class ResponseParser : LLParser<RtspResponse>
    {
        protected override RtspResponse ParseFunction()  
        {
            string line = PGetLine();
            // An empty line or an unparsable status line yields null rather than a response.
            if (string.IsNullOrEmpty(line))
                return null;

            RtspResponseStatusLine statusLine = new RtspResponseStatusLineParser().Parse(line);
            if (statusLine == null)
                return null;

            return new RtspResponse(statusLine);
        }
    }
}
