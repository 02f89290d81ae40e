/*
 * Keeps the Date value as raw text in a DateHeader; an empty value yields null.
 */
namespace Ozeki.Camera
{
    class DateParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string time = PGetLine();
            if (string.IsNullOrEmpty(time))
                return null;

            return new DateHeader(time);
        }
    }
}
