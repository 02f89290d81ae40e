/*
 * Parses "RTSP/major.minor" at the cursor, so "RTSP/1.0" gives the version string "1.0". A missing
 * prefix, slash, number or dot gives null. The string is rebuilt from the parsed integers, so
 * "RTSP/01.0" also gives "1.0".
 */
using Ozeki.Common;

namespace Ozeki.Camera
{
    internal class VersionParser : LLParser<VersionHeader>
    {
        protected override VersionHeader ParseFunction()
        {
            if (!PString("RTSP"))
            {
                return null;
            }

            if (!PChar('/'))
            {
                return null;
            }

            int? major = PInt();

            if (!major.HasValue)
            {
                return null;
            }

            if (!PChar('.'))
            {
                return null;
            }

            int? minor = PInt();

            if (!minor.HasValue)
            {
                return null;
            }

            return new VersionHeader(string.Format("{0}.{1}", major, minor));
        }
    }
}
