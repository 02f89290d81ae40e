/*
 * Parses a Session value of the form "id[;timeout=N]". For example, "12345678;timeout=60" gives id
 * "12345678" with timeout 60. Whatever follows the id is optional. A missing ';', a name other
 * than timeout (trimmed and compared case-insensitively), a missing '=' or a non-integer value all
 * yield a header with the id only. An empty id gives null.
 */
namespace Ozeki.Camera
{
    internal class SessionParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string? session = PUntil(';');

            if (string.IsNullOrEmpty(session))
            {
                return null;
            }

            SessionHeader sessionParam = new SessionHeader(session);

            SkipSpaces();
            if (!PChar(';'))
            {
                return sessionParam;
            }

            SkipSpaces();
            string? timeoutString = PUntil('=');

            if (string.IsNullOrEmpty(timeoutString))
            {
                return sessionParam;
            }

            if (timeoutString.Trim().ToUpper() != "TIMEOUT")
            {
                return sessionParam;
            }

            if (!PChar('='))
            {
                return sessionParam;
            }

            int? timeout = PInt();

            if (!timeout.HasValue)
            {
                return sessionParam;
            }

            return new SessionHeader(session, timeout.Value);

        }
    }
}
