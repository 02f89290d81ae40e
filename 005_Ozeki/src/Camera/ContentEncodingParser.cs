/*
 * Builds a ContentEncodingHeader from the read line, kept as plain text; an empty line yields
 * null.
 */
namespace Ozeki.Camera
{
    class ContentEncodingParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string encoding = PGetLine();
            if (string.IsNullOrEmpty(encoding))
                return null;

            return new ContentEncodingHeader(encoding);
        }
    }
}
