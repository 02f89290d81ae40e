using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public static class InternalSIPHeaderEx
    {
        /// <summary>
        /// Creates SIPHeader instance from Header.
        /// </summary>
        /// <param name="header">The header to convert.</param>
        public static SIPHeader ToSIPHeader(this Header header)
        {
            // The split happens at the first colon, so colons in the value, as in
            // "sip:bob@host:5060", stay in the value.
            string section = header.SIPStringPart();
            
            // indexof :
            string name = string.Empty;
            string value = string.Empty;

            for (int i = 0; i < section.Length; i++)
            {
                if (section[i] == ':')
                {
                    name = section.Substring(0, i).Trim();
                    value = section.Substring(i + 1, section.Length - i - 1).Trim();
                    break;
                }
            }
            // Text with no colon gives an empty name and an empty value.
            return new SIPHeader(name, value);
        }

        /// <summary>
        /// Creates Header instance from SIPHeader.
        /// </summary>
        /// <param name="header">The header to convert.</param>
        public static Header ToSIPHeader(this SIPHeader header)
        {
            return new ExtensionHeader(header.HeaderName, header.Value);
        }

        /// <summary>
        /// Returns the instance with the given additional headers.
        /// </summary>
        public static SIPMessage AddAdditionalHeaders(this SIPMessage msg, IEnumerable<SIPHeader> additionalHeaders)
        {
            // Headers are added in enumeration order; the same message instance is changed and
            // returned, so calls can be chained.
            foreach (SIPHeader h in additionalHeaders)
            {
                ExtensionHeader header = new ExtensionHeader(h.HeaderName, h.Value);
                msg.AddHeader(header);
            }
            return msg;
        }
    }
}
