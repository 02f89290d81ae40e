/*
 * Maps the MimeType enum to a VoIPMediaType pair, to its type/subtype text, and back from that
 * text. The five listed values round-trip: FromString(AsString(x)) returns x for each of them.
 */
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Extension methods of MimeType.
    /// </summary>
    public static class MimeTypeEx
    {
        /// <summary>
        /// Returns a VoIPMediaType instance created from MimeType.
        /// </summary>
        public static VoIPMediaType AsMediaType(this MimeType mimeType)
        {
            // Enum values without a case below keep these defaults and come out as text/plain.
            string type = "text";
            string subType = "plain";
            switch (mimeType)
            {
                case MimeType.Text_Plain:
                    type = "text";
                    subType = "plain";
                    break;
                case MimeType.Text_Html:
                    type = "text";
                    subType = "html";
                    break;
                case MimeType.Application_SDP:
                    type = "application";
                    subType = "sdp";
                    break;
                case MimeType.Application_DTMF:
                    type = "application";
                    subType = "dtmf";
                    break;
                case MimeType.Application_MsgIsComposing:
                    type = "application";
                    subType = "im-iscomposing+xml";
                    break;
            }
            return new VoIPMediaType(type, subType);
        }

        /// <summary>
        /// Returns the string presentation of the given MIME type.
        /// </summary>
        public static string AsString(this MimeType mimeType)
        {
            switch (mimeType)
            {
                case MimeType.Text_Plain:
                    return "text/plain";
                case MimeType.Text_Html:
                    return "text/html";
                case MimeType.Application_SDP:
                    return "application/sdp";
                case MimeType.Application_DTMF:
                    return "application/dtmf";
                case MimeType.Application_MsgIsComposing:
                    return "application/im-iscomposing+xml"; // RFC 3994
                // Any other value yields an empty string, unlike AsMediaType, which falls back to
                // text/plain.
                default: return "";
            }
        }

        /// <summary>
        /// Creates a MIME type from the given string.
        /// </summary>
        public static MimeType FromString(string mimeType)
        {
            // Matching is case-insensitive but exact, so a value carrying parameters such as
            // application/sdp;charset=utf-8 hits no case. A null argument throws on ToLower.
            switch(mimeType.ToLower())
            {
                case "text/plain":
                    return MimeType.Text_Plain;
                case "text/html":
                    return MimeType.Text_Html;
                case "application/sdp":
                    return MimeType.Application_SDP;
                case "application/im-iscomposing+xml":
                    return MimeType.Application_MsgIsComposing;
                case "application/dtmf":
                    return MimeType.Application_DTMF;
                default:
                    // Unknown text falls back to Text_Plain, so callers cannot tell it apart from
                    // a real text/plain.
                    return MimeType.Text_Plain;
            }
        }
    }
}
