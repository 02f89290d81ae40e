/*
 * Maps the read line to an RtspContentType and wraps it in a ContentTypeHeader.
 */
namespace Ozeki.Camera
{
    class ContentTypeParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string longtype = PGetLine();
            if (string.IsNullOrEmpty(longtype))
                return null;

            RtspContentType type = RtspContentTypeEx.AsRtspContentType(longtype);
            // A NONE result rejects the whole header, and the raw text is not kept.
            if (type == RtspContentType.NONE)
                return null;

            return new ContentTypeHeader(type);
        }
    }
}
