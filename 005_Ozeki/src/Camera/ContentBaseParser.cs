/*
 * Wraps the read line in a ContentBaseHeader; an empty or null line yields null instead.
 */
namespace Ozeki.Camera
{
    class ContentBaseParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string type = PGetLine();
            if (string.IsNullOrEmpty(type))
                return null;

            return new ContentBaseHeader(type);
        }
    }
}
