/*
 * Parses the Content-Length value as a number into a ContentLengthHeader; no number read gives
 * null.
 */
namespace Ozeki.Camera
{
    class ContentLengthParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            int? length = PInt();
            if (!length.HasValue)
                return null;

            return new ContentLengthHeader(length.Value);
        }
    }
}
