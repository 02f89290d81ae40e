using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represent a SIP message.
    /// </summary>
    public class SIPMessageInfo
    {
        /// <summary>
        /// Gets or sets whether the type of message is a request.
        /// </summary>
        public bool IsRequest { get; set; }

        /// <summary>
        /// Gets or sets the first line of the message.
        /// The firts line is the request-line in case of a request,
        /// but in case of a resposne it is the Status-line.
        /// </summary>
        public string FirstLine { get; set; }

        /// <summary>
        /// Gets the list of SIP headers.
        /// </summary>
        public List<SIPHeader> Headers { get; set; }
        
        /// <summary>
        /// Gets or sets the body of the message.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public SIPMessageInfo()
        {
            Headers = new List<SIPHeader>();
        }

        /// <summary>
        /// Creates a new instance of this class marked explicitly as request.
        /// </summary>
        /// <param name="isRequest">True if the message is a request (i.e. INVITE), false if its a response (like 200 OK).</param>
        public SIPMessageInfo(bool isRequest)
            : this()
        {
            this.IsRequest = isRequest;
        }

        /// <summary>
        /// Returns a SIP header with the given name.
        /// </summary>
        public SIPHeader GetHeader(string headerName)
        {
            string lowerName = headerName.ToLower();
            foreach (SIPHeader h in Headers)
            {
                // The first header with a matching name wins, ignoring case; later duplicates
                // cannot be reached through this method.
                if (h.HeaderName.ToLower() == lowerName)
                {
                    return h;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the string presentation of the SIP message.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // No line break is added after the first line, so FirstLine must end with "\r\n"
            // itself or the first header is joined to it.
            builder.Append(FirstLine);
            
            foreach (SIPHeader h in Headers)
            {
                builder.Append(string.Format("{0}: {1}\r\n", h.HeaderName, h.Value));
            }

            if (!string.IsNullOrEmpty(Body))
            {
                // The blank line between headers and body is written only when there is a body.
                builder.Append("\r\n" + Body);
            }

            return builder.ToString();
        }
    }
}
