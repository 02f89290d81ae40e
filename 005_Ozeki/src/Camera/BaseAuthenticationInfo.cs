namespace Ozeki.Camera
{
    /// <summary>
    /// The digest credentials a client sent in its Authorization header, with the method of the
    /// request they came with; <see cref="CameraServer.CheckPassword"/> checks them against a password.
    /// </summary>
    public class BaseAuthenticationInfo
    {
        /// <summary>The user name.</summary>
        public string AuthName { get; set; }

        /// <summary>The realm of the challenge.</summary>
        public string Realm { get; set; }

        /// <summary>The nonce of the challenge.</summary>
        public string Nonce { get; set; }

        /// <summary>The digest URI.</summary>
        public string Uri { get; set; }

        /// <summary>The digest response the client computed.</summary>
        public string Response { get; set; }

        /// <summary>The method of the request.</summary>
        public string Method { get; set; }

        /// <summary>The client nonce (with qop only).</summary>
        public string CNonce { get; set; }

        /// <summary>The body of the request (for qop=auth-int only).</summary>
        public string EntityBody { get; set; }
    }
}
