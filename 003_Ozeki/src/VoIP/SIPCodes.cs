using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The SIP methods of RFC 3261; every other method (INFO, MESSAGE, REFER, SUBSCRIBE, NOTIFY,
    /// ...) is an Extension with its own token.
    /// </summary>
    public enum MethodType
    {
        /// <summary>INVITE.</summary>
        Invite,
        /// <summary>ACK.</summary>
        Ack,
        /// <summary>BYE.</summary>
        Bye,
        /// <summary>CANCEL.</summary>
        Cancel,
        /// <summary>OPTIONS.</summary>
        Options,
        /// <summary>REGISTER.</summary>
        Register,
        /// <summary>Any other method; the token names it.</summary>
        Extension
    }

    /// <summary>
    /// The response status codes of RFC 3261 (and the extensions in common use).
    /// </summary>
    public enum ResponseCodes
    {
        /// <summary>100</summary>
        Trying = 100,
        /// <summary>180</summary>
        Ringing = 180,
        /// <summary>181</summary>
        CallIsBeingForwarded = 181,
        /// <summary>182</summary>
        Queued = 182,
        /// <summary>183</summary>
        SessionProgress = 183,
        /// <summary>200</summary>
        OK = 200,
        /// <summary>202</summary>
        Accepted = 202,
        /// <summary>300</summary>
        MultipleChoices = 300,
        /// <summary>301</summary>
        MovedPermanently = 301,
        /// <summary>302</summary>
        MovedTemporarily = 302,
        /// <summary>305</summary>
        UseProxy = 305,
        /// <summary>380</summary>
        AlternativeService = 380,
        /// <summary>400</summary>
        BadRequest = 400,
        /// <summary>401</summary>
        Unauthorized = 401,
        /// <summary>402</summary>
        PaymentRequired = 402,
        /// <summary>403</summary>
        Forbidden = 403,
        /// <summary>404</summary>
        NotFound = 404,
        /// <summary>405</summary>
        MethodNotAllowed = 405,
        /// <summary>406</summary>
        NotAcceptable = 406,
        /// <summary>407</summary>
        ProxyAuthenticationRequired = 407,
        /// <summary>408</summary>
        RequestTimeout = 408,
        /// <summary>410</summary>
        Gone = 410,
        /// <summary>413</summary>
        RequestEntityTooLarge = 413,
        /// <summary>414</summary>
        RequestURITooLong = 414,
        /// <summary>415</summary>
        UnsupportedMediaType = 415,
        /// <summary>416</summary>
        UnsupportedURIScheme = 416,
        /// <summary>420</summary>
        BadExtension = 420,
        /// <summary>421</summary>
        ExtensionRequired = 421,
        /// <summary>423</summary>
        IntervalTooBrief = 423,
        /// <summary>480</summary>
        TemporarilyUnavailable = 480,
        /// <summary>481</summary>
        CallTransactionDoesNotExist = 481,
        /// <summary>482</summary>
        LoopDetected = 482,
        /// <summary>483</summary>
        TooManyHops = 483,
        /// <summary>484</summary>
        AddressIncomplete = 484,
        /// <summary>485</summary>
        Ambiguous = 485,
        /// <summary>486</summary>
        BusyHere = 486,
        /// <summary>487</summary>
        RequestTerminated = 487,
        /// <summary>488</summary>
        NotAcceptableHere = 488,
        /// <summary>489</summary>
        BadEvent = 489,
        /// <summary>491</summary>
        RequestPending = 491,
        /// <summary>493</summary>
        Undecipherable = 493,
        /// <summary>500</summary>
        ServerInternalError = 500,
        /// <summary>501</summary>
        NotImplemented = 501,
        /// <summary>502</summary>
        BadGateway = 502,
        /// <summary>503</summary>
        ServiceUnavailable = 503,
        /// <summary>504</summary>
        ServerTimeout = 504,
        /// <summary>505</summary>
        VersionNotSupported = 505,
        /// <summary>513</summary>
        MessageTooLarge = 513,
        /// <summary>600</summary>
        BusyEverywhere = 600,
        /// <summary>603</summary>
        Decline = 603,
        /// <summary>604</summary>
        DoesNotExistAnywhere = 604,
        /// <summary>606</summary>
        NotAcceptableGlobal = 606,
    }

    /// <summary>
    /// The reason phrases of the status codes (RFC 3261 section 21).
    /// </summary>
    public class SIPReasonPhrases
    {
        private static readonly Dictionary<int, string> _phrases = new Dictionary<int, string>
        {
            { 100, "Trying" }, { 180, "Ringing" }, { 181, "Call Is Being Forwarded" }, { 182, "Queued" },
            { 183, "Session Progress" }, { 200, "OK" }, { 202, "Accepted" }, { 300, "Multiple Choices" },
            { 301, "Moved Permanently" }, { 302, "Moved Temporarily" }, { 305, "Use Proxy" },
            { 380, "Alternative Service" }, { 400, "Bad Request" }, { 401, "Unauthorized" },
            { 402, "Payment Required" }, { 403, "Forbidden" }, { 404, "Not Found" },
            { 405, "Method Not Allowed" }, { 406, "Not Acceptable" }, { 407, "Proxy Authentication Required" },
            { 408, "Request Timeout" }, { 410, "Gone" }, { 413, "Request Entity Too Large" },
            { 414, "Request-URI Too Long" }, { 415, "Unsupported Media Type" }, { 416, "Unsupported URI Scheme" },
            { 420, "Bad Extension" }, { 421, "Extension Required" }, { 423, "Interval Too Brief" },
            { 480, "Temporarily Unavailable" }, { 481, "Call/Transaction Does Not Exist" },
            { 482, "Loop Detected" }, { 483, "Too Many Hops" }, { 484, "Address Incomplete" },
            { 485, "Ambiguous" }, { 486, "Busy Here" }, { 487, "Request Terminated" },
            { 488, "Not Acceptable Here" }, { 489, "Bad Event" }, { 491, "Request Pending" },
            { 493, "Undecipherable" }, { 500, "Server Internal Error" }, { 501, "Not Implemented" },
            { 502, "Bad Gateway" }, { 503, "Service Unavailable" }, { 504, "Server Time-out" },
            { 505, "Version Not Supported" }, { 513, "Message Too Large" }, { 600, "Busy Everywhere" },
            { 603, "Decline" }, { 604, "Does Not Exist Anywhere" }, { 606, "Not Acceptable" },
        };

        /// <summary>
        /// The phrase of the code; an unknown code gets the phrase of its class ("Unknown" when
        /// the class is unknown too).
        /// </summary>
        public string GetReasonPhrase(int statusCode)
        {
            if (_phrases.TryGetValue(statusCode, out string phrase) || _phrases.TryGetValue(statusCode / 100 * 100, out phrase))
            {
                return phrase;
            }
            return "Unknown";
        }
    }

    /// <summary>
    /// The content types the SDK sends.
    /// </summary>
    public enum MimeType
    {
        /// <summary>text/plain</summary>
        Text_Plain,
        /// <summary>text/html</summary>
        Text_Html,
        /// <summary>application/sdp</summary>
        Application_SDP,
        /// <summary>application/dtmf</summary>
        Application_DTMF,
        /// <summary>application/im-iscomposing+xml</summary>
        Application_MsgIsComposing
    }
}
