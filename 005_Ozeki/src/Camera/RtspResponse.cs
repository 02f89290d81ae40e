/*
 * Serialises an RTSP response as the status line, the headers, a blank line and then an optional
 * body, with each line ended by CRLF. The header list is read under the Sync lock shared with the
 * base message.
 */
using System.Text;

namespace Ozeki.Camera
{
    /// <summary>
    /// The RTSP response is an instance of the AbstractRtspMessage. It represents a valid response object as specified in the RTSP standard.
    /// </summary>
    public class RtspResponse : AbstractRtspMessage
    {
        public RtspResponseStatusLine StatusLine { get; private set; }

        public RtspResponse(RtspResponseStatusLine statusLine)
        {
            StatusLine = statusLine;
            // A null status line still builds a response but leaves Version unset instead of
            // throwing here.
            if (statusLine == null)
                return;

            Version = StatusLine.Version;
        }

        public override string ToRtspString()
        {
            StringBuilder output = new StringBuilder();
            output.Append(StatusLine.ToRtspString());
            output.Append("\r\n");
            lock (Sync)
            {
                foreach (BaseRtspHeader header in Headers)
                {
                    output.Append(header.ToRtspString());
                    output.Append("\r\n");
                }
                // This empty line ends the header block and is written even when there are no
                // headers.
                output.Append("\r\n");

                // The body is appended only when it is non-empty and gets its own trailing CRLF.
                // Without a body, the output ends right after the blank line.
                if (!string.IsNullOrEmpty(Body))
                {
                    output.Append(Body);
                    output.Append("\r\n");
                }

                return output.ToString();
            }
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            // This is a short form for logs; Cseq comes from the header list and is 0 when no CSeq
            // header exists.
            output.Append("CSeq: ").Append(Cseq).Append(", Status: ").Append(StatusLine.Status);
            return output.ToString();
        }
    }
}
