/*
 * Holds the session name, session id and local address a camera server shares, and generates
 * random SSRCs and nonces.
 */
using System;

namespace Ozeki.Camera
{
    class CameraServerConfigurer
    {
        static Random rnd = new Random();

        internal string SessionName = "OzekiStreamingServer";

        internal string SessionId = "1";

        internal string LocalIP
        {
            get;
            set;
        }

        internal long GenerateSSRC()
        {
            // Gives an eight-digit value from 10000000 to 99999998, because Next excludes its
            // upper bound.
            return rnd.Next(10000000, 99999999);
        }

        internal string GenerateNonce()
        {
            return Guid.NewGuid().ToString().TrimStart('{').TrimEnd('}').Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
