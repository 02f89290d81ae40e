/*
 * Returns the rest of the line after leading spaces as a ServerHeader, or null when that text is
 * empty.
 */
namespace Ozeki.Camera
{
    internal class ServerParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string? server = PGetLine();

            if (string.IsNullOrEmpty(server))
            {
                return null;
            }

            return new ServerHeader(server);
        }
    }
}
