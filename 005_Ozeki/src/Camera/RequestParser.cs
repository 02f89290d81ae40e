using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class deserializes a client request and returns with the request object.
    /// </summary>
    class RequestParser : LLParser<AbstractRtspMessage>
    {
        protected override AbstractRtspMessage ParseFunction()
        {
            // Only the request line is read here; headers are not parsed by this parser.
            string line = PGetLine();
            if (string.IsNullOrEmpty(line))
                return null;

            RtspRequestLine requestLine = new RtspRequestLineParser().Parse(line);
            if (requestLine == null)
                return null;

            // Headers and body are not read here; the request starts with none.
            return new RtspRequest(requestLine);
         }
    }
}
