using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki.Camera
{
    /// <summary>
    /// Whether it is a request or a response, a method in common is the ToRtspString() method that returns an RTSP text format output of the object.
    /// </summary>
    public abstract class AbstractRtspMessage : IRtspString
    {
        /// <summary>
        /// The protected sync object is a thread synchronization object, used by the child class through locking.
        /// </summary>
        protected object Sync { get; private set; }
        /// <summary>
        /// The headers list contains the BaseRtspHeader objects. 
        /// </summary>
        public List<BaseRtspHeader> Headers { get; private set; }
        /// <summary>
        /// The body contains the body of the Request and Response messages.
        /// </summary>
        public string Body { get; private set; }
        /// <summary>
        /// CSeq of the message, read from its CSeqHeader; 0 when the message carries no CSeq
        /// header.
        /// </summary>
        public int Cseq
        {
            get
            {
                CSeqHeader header = GetHeader<CSeqHeader>();
                return header != null ? header.CSeq : 0;
            }
        }
        /// <summary>
        /// The RTSP version of the message.
        /// </summary>
        public string Version { get; protected set; }
        /// <summary>
        /// Only code in this assembly can derive a message; every instance starts with its own lock
        /// object and an empty header list.
        /// </summary>
        internal AbstractRtspMessage()
        { 
            Sync = new object();
            Headers = new List<BaseRtspHeader>();
        }
        /// <summary>
        /// Gets the specified header generic.
        /// </summary>
        /// <typeparam name="T">Header type as a generic type. This must be a subclass of BaseRtspHeader.</typeparam>
        /// <returns>Returns with the header object or a null reference, if the message does not contain the specified header.</returns>
        public T GetHeader<T>() where T : BaseRtspHeader
        {
            Type targetType = typeof(T);
            lock (Sync)
            {
                // Returns the first header whose runtime type is exactly T, so a subclass of T
                // does not match.
                foreach (BaseRtspHeader header in Headers)
                {
                    // A null entry ends the search with null, even if a matching header follows
                    // it.
                    if (header == null)
                        return null;

                    if (header.GetType() != targetType)
                        continue;

                    return (T) header;
                }
                return null;
            }
        }
        /// <summary>
        /// The ToRtspString() method to return the different message headers in text format.
        /// </summary>
        /// <returns>The different message headers in text format</returns>
        public virtual string ToRtspString()
        {
            // Each header is followed by CRLF; this base form writes no start line, no blank line
            // and no body.
            StringBuilder output = new StringBuilder();
            lock (Sync)
            {
                foreach (BaseRtspHeader header in Headers)
                {
                    output.Append(header.ToRtspString()).Append("\r\n");
                }
                return output.ToString();
            }
        }
        /// <summary>
        /// This method adds the header to the Headers list.
        /// </summary>
        /// <param name="header">The header.</param>
        internal void AddHeader(BaseRtspHeader header)
        {
            lock (Sync)
            {
                // Duplicates are allowed; adding the same header type twice makes GetHeader return
                // the earlier one.
                Headers.Add(header);
            }
        }
        /// <summary>
        /// This method removes the header from the Headers list.
        /// </summary>
        /// <param name="header">The header.</param>
        internal void RemoveHeader(BaseRtspHeader header)
        {
            lock (Sync)
            {
                Headers.Remove(header);
            }
        }
        /// <summary>
        /// This method sets up the body.
        /// </summary>
        /// <param name="body">Text, which will be set up as the body.</param>
        internal void SetBody(string body)
        {
            // Body is set without taking Sync, unlike the header list.
            Body = body;
        }
    }
}
