/*
 * Turns the rest of the line after leading spaces into a UserAgentHeader. An empty value gives
 * null, so RtspParser drops the header.
 */
namespace Ozeki.Camera
{
    internal class UserAgentParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string? agentString = PGetLine();

            if (string.IsNullOrEmpty(agentString))
            {
                return null;
            }

            return new UserAgentHeader(agentString);
        }
    }
}
