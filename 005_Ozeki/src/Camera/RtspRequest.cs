using System.Text;

namespace Ozeki.Camera
{
    /// <summary>
    /// RtspRequest contains all information, that defines an RTSP request.
    /// 
    /// RtspRequest IS-A AbstractRtspMessage.
    /// </summary>
    public class RtspRequest : AbstractRtspMessage, ICloneable<RtspRequest>
    {
        public RtspRequestLine RequestLine { get; private set; }
        /// <summary>
        /// RtspRequest constructor.
        /// </summary>
        /// <param name="requestLine">Request line object, which is required for the request.</param>
        public RtspRequest(RtspRequestLine requestLine)
        {
            // Version is copied from the request line, so a null request line throws here.
            RequestLine = requestLine;
            Version = RequestLine.Version;
        }
        /// <summary>
        /// This method creates a copy of the request.
        /// </summary>
        public RtspRequest Clone()
        {
            // The request line is cloned, but header objects are shared with the copy, so the two
            // requests hold the same instances.
            RtspRequest request = new RtspRequest(RequestLine.Clone());
            lock (Sync)
            {
                foreach (BaseRtspHeader header in Headers)
                {
                    request.AddHeader(header);	// shallow copy, because headers are immutable
                }
                request.SetBody(Body);
                return request;
            }
        }
        /// <summary>
        /// This method provides the request building process. In this operation the request line will be set first, next the headers will be defined.
        /// </summary>
        /// <returns>The request in text format.</returns>
        public override string ToRtspString()
        {
            StringBuilder output = new StringBuilder();
            output.Append(RequestLine.ToRtspString()).Append("\r\n");

            lock (Sync)
            {
                foreach (BaseRtspHeader header in Headers)
                {
                    // Null headers are skipped here, while the base ToRtspString would fail on
                    // them.
                    if (header == null)
                        continue;

                    output.Append(header.ToRtspString()).Append("\r\n");
                }
                // The empty line ends the header block; the request body is never written.
                output.Append("\r\n");
                return output.ToString();
            }
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("Cseq: ").Append(Cseq).Append(", Method: ").Append(RequestLine.Method);
            return output.ToString();
        }
    }
}
