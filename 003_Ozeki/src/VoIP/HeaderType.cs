/*
 * SIP header field kinds with implicit values numbered from 0 in declaration order. After
 * Extension, the members run alphabetically.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Enumeration of SIP header fields.
    /// </summary>
    public enum HeaderType
    {
        /// <summary>
        /// Extension is 0 and the default. Inserting or reordering members shifts the numeric value
        /// of every member after it, which matters wherever these values are stored as integers.
        /// </summary>
        Extension,

        Accept,
        AcceptEncoding,
        AcceptLanguage,
        AlertInfo,
        Allow,

        AuthenticationInfo,
        Authorization,

        CallID,
        CallInfo,
        Contact,
        ContentDisposition,
        ContentEncoding,
        ContentLanguage,
        ContentLength,
        ContentType,
        CSeq,

        Date,

        ErrorInfo,
        Expires,

        From,

        InReplyTo,
        MaxForwards,
        MinExpires,
        MIMEVersion,
        Organization,

        Priority,
        ProxyAuthenticate,
        ProxyAuthorization,
        ProxyRequire,

        RecordRoute,
        ReplyTo,
        Require,
        RetryAfter,
        Route,

        Server,
        Subject,
        Supported,

        Timestamp,
        To,

        Unsupported,
        UserAgent,

        Via,

        Warning,
        WWWAuthenticate
    }
}
