namespace Ozeki.VoIP
{
    /// <summary>
    /// SIP response codes and custom error codes used by the call.
    /// </summary>
    public enum CallError
    {
        #region Custom Status Codes

        /// <summary> 0 - No error occured. </summary>
        [OzA_NiceTypeName("0 - No error")]
        NoError = 0,
        /// <summary> 1 - No response received to a request (e.g. BYE) from the other party. </summary>
        [OzA_NiceTypeName("1 - No response received to a request (e.g. BYE) from the other party.")]
        NoResponse = 1,
        /// <summary> 2 - Incorrect media protocol in SDP. </summary>
        [OzA_NiceTypeName("2 - Incorrect media protocol in SDP.")]
        SRTPError = 2, // media protocol error
        /// <summary> 3 - Connection lost with the remote address. </summary>
        [OzA_NiceTypeName("3 - Connection lost with the remote address.")]
        ConnectionError = 3, // network connection error
        /// <summary> 4 - The user-agent could not parse the message. </summary>
        [OzA_NiceTypeName("4 - The user-agent could not parse the message.")]
        ParseError = 4, // message parse error
        /// <summary> 5 - Generic failure for a SIP request. </summary>
        [OzA_NiceTypeName("5 - Generic failure for a SIP request.")]
        RequestFailure = 5, // general sip request failed
        /// <summary> 6 - Unexpected error occured. </summary>
        [OzA_NiceTypeName("6 - Unexpected error occurred.")]
        UnknownError = 6, // unknown general custom error (in other parties)

        #endregion

        /// <summary> 400 - The request could not be understood due to malformed syntax. </summary>
        [OzA_NiceTypeName("400 - The request could not be understood due to malformed syntax.")]
        BadRequest = 400,
        /// <summary> 403 - The server understood the request, but is refusing to fulfill it. </summary>
        [OzA_NiceTypeName("403 - The server understood the request, but is refusing to fulfill it.")]
        Forbidden = 403,
        /// <summary> 404 - The server has definitive information that the user does not exist at the domain specified in the Request-URI. </summary>
        [OzA_NiceTypeName("404 - The server has definitive information that the user does not exist at the domain specified in the Request-URI.")]
        NotFound = 404,
        /// <summary> 408 - The server could not produce a response within a suitable amount of time. </summary>
        [OzA_NiceTypeName("408 - The server could not produce a response within a suitable amount of time.")]
        RequestTimedOut = 408,
        /// <summary> 410 - The requested resource is no longer available at the server and no forwarding address is known.  </summary>
        [OzA_NiceTypeName("410 - The requested resource is no longer available at the server and no forwarding address is known.")]
        Gone = 410,
        /// <summary> 415 - The server is refusing to service the request because the message body of the request is in a format not supported by the server for the requested method. </summary>
        [OzA_NiceTypeName("415 - The server is refusing to service the request because the message body of the request is in a format not supported by the server for the requested method.")]
        UnsupportedMediaType = 415,
        /// <summary> 480 - The callee's end system was contacted successfully but the callee is currently unavailable.  </summary>
        [OzA_NiceTypeName("480 - The callee's end system was contacted successfully but the callee is currently unavailable.")]
        TemporarilyUnavailable = 480,
        /// <summary> 481 - This status indicates that the UAS received a request that does not match any existing dialog.  </summary>
        [OzA_NiceTypeName("481 - This status indicates that the UAS received a request that does not match any existing dialog.")]
        CallDoesNotExist = 481,
        /// <summary> 484 - The server received a request with a Request-URI that was incomplete. </summary>
        [OzA_NiceTypeName("484 - The server received a request with a Request-URI that was incomplete.")]
        AddressIncomplete = 484,
        /// <summary> 486 - The callee's end system was contacted successfully, but the callee is currently not willing or able to take additional calls at this end system. </summary>
        [OzA_NiceTypeName("486 - The callee's end system was contacted successfully, but the callee is currently not willing or able to take additional calls at this end system.")]
        BusyHere = 486,
        /// <summary> 488 - The session description such as the bandwidth, addressing type or codecs were not acceptable. </summary>
        [OzA_NiceTypeName("488 - The session description such as the bandwidth, addressing type or codecs were not acceptable.")]
        NotAcceptableHere = 488,
        /// <summary> 491 - There is a pending request within the same call. </summary>
        [OzA_NiceTypeName("491 - There is a pending request within the same call.")]
        RequestPending = 491,
        /// <summary> 500 - The server encountered an unexpected condition that prevented it from fulfilling the request. </summary>
        [OzA_NiceTypeName("500 - The server encountered an unexpected condition that prevented it from fulfilling the request.")]
        ServerInternalError = 500,
        /// <summary> 501 - The server does not support the functionality required to fulfill the request. </summary>
        [OzA_NiceTypeName("501 - The server does not support the functionality required to fulfill the request.")]
        NotImplemented = 501,
        /// <summary> 502 - The server, while acting as a gateway or proxy, received an invalid response from the downstream server it accessed in attempting to fulfill the request. </summary>
        [OzA_NiceTypeName("502 - The server, while acting as a gateway or proxy, received an invalid response from the downstream server it accessed in attempting to fulfill the request.")]
        BadGateway = 502,
        /// <summary>
        /// 503 - The server is temporarily unable to handle the request; this is the only 5xx entry
        /// left with an empty display name.
        /// </summary>
        [OzA_NiceTypeName("")]
        ServiceUnavailable = 503,
        /// <summary> 504 - The server did not receive a timely response from an external server it accessed in attempting to process the request. </summary>
        [OzA_NiceTypeName("504 - The server did not receive a timely response from an external server it accessed in attempting to process the request.")]
        ServerTimeout = 504,
        /// <summary> 513 - The server was unable to process the request since the message length exceeded its capabilities. </summary>
        [OzA_NiceTypeName("513 - The server was unable to process the request since the message length exceeded its capabilities.")]
        MessageTooLarge = 513,
        /// <summary> 600 - The callee's end system was contacted successfully but the callee is busy and does not wish to take the call at this time. </summary>
        [OzA_NiceTypeName("600 - The callee's end system was contacted successfully but the callee is busy and does not wish to take the call at this time.")]
        BusyEverywhere = 600,
        /// <summary> 603 - The callee's machine was successfully contacted but the user explicitly does not wish to or cannot participate. </summary>
        [OzA_NiceTypeName("603 - The callee's machine was successfully contacted but the user explicitly does not wish to or cannot participate.")]
        GlobalFailureDecline = 603,
        /// <summary>
        /// 604 - The server has definitive information that the user does not exist anywhere; the
        /// display name is empty, unlike the entries around it.
        /// </summary>
        [OzA_NiceTypeName("")]
        DoesNotExistAnywhere = 604,
        /// <summary> 606 - The session description such as the bandwidth, addressing type or codecs were not acceptable. </summary>
        [OzA_NiceTypeName("606 - The session description such as the bandwidth, addressing type or codecs were not acceptable.")]
        GlobalFailureNotAcceptable = 606,
        /// <summary> 699 - The server has definitive information about a particular user, not just the particular instance. </summary>
        [OzA_NiceTypeName("699 - The server has definitive information about a particular user, not just the particular instance.")]
        GlobalFailure = 699
    }
}
