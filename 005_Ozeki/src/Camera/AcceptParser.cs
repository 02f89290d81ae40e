/*
 * Turns an Accept header value into an AcceptHeader; an empty or missing value yields null.
 */
namespace Ozeki.Camera
{
    class AcceptParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string type = PGetLine();
            if (string.IsNullOrEmpty(type))
                return null;

            return new AcceptHeader(type);
        }
    }
}
