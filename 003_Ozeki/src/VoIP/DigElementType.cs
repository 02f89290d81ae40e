namespace Ozeki.VoIP
{
    /// <summary>    
    /// Describes the type of the digest element.
    /// </summary>
    public enum DigElementType
    { 
        /// <summary>
        /// Names of the fields in a digest authentication header, covering both challenge and
        /// response fields.
        /// </summary>
        Username,
        DigestUri,
        Algorithm,
        Qop,
        CNonce,
        Nc,
        DResponse,
        Realm,
        Nonce,
        Opaque,
        Stale,
        Domain,
        NextNonce,
        RspAuth,
        AuthParam,
        /// <summary>Realm (other spelling).</summary>
        realm = Realm,
        /// <summary>Nonce (other spelling).</summary>
        nonce = Nonce,
        /// <summary>The digest response (other spelling).</summary>
        response = DResponse
    }
}
