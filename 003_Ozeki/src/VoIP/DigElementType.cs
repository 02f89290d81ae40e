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
        AuthParam
    }
}
