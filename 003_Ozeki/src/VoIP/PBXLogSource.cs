/*
 * Registers the program's table of log messages with the shared log manager, each entry pairing a
 * severity level, a numeric code and a format text with numbered placeholders. RegisterLogCodes is
 * the only entry point, and a static flag makes every later call return at once, so it can be
 * called from several start-up paths without registering twice. Codes are grouped into ranges by
 * component, as the inline range comments state. Within a group the calls do not follow numeric
 * order, so a message is identified by its code, never by where its call sits.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains method for registering logging codes
    /// </summary>
    public static class PBXLogSource
    {
        #region Static attributes

        /// <summary>
        /// True if codes are already registered, false otherwise
        /// </summary>
        private static bool registered;

        #endregion

        #region Static methods

        /// <summary>
        /// Registers logging codes
        /// </summary>
        public static void RegisterLogCodes()
        {
            // The flag is read here and set only after the last registration, so if any
            // registration throws part-way, the flag stays false and the next call starts again
            // from the first code.
            if (registered)
                return;

            // Authenticator: 83000-83099
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83000, "Add nonce. RemoteEndPoint:{0}, Nonce:{1}, Method:{2}");
            // Placeholder positions differ between the nonce messages: the method is {2} in 83000
            // but {1} in 83001 and 83004, so the values logged with each code must follow that
            // code's own order.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83001, "Get nonce. RemoteEndPoint:{0}, Method:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83004, "Remove nonce: remoteEndPoint:{0}, method:{1}");
            // 83002 and 83005 have no placeholders; their text is fixed.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83002, "Nonce timer elapsed");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83003, "New nonce generated: {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83005, "Message is response, skipping authentication");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83006, "Request does not require authentication. Method:{0}");

            // 83007 takes four values: the auth ID, then the CSeq split into {1} and {2} with a
            // space between them, which in SIP are the sequence number and the method, then the
            // Call-ID as {3}.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83007, "Authenticating request. AuthID:{0}, CSeq:{1} {2}, CallID:{3}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83008, "Endpoint is authenticated, skipping authentication. AuthID:{0}");

            // Warnings 83009 to 83016 each report a missing authorization header, a missing part
            // of it, or a stale nonce, and each takes only the auth ID as {0}.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83009, "No authorization header found in SIP message. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83010, "Invalid auth header: no 'credentials' found. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83011, "Invalid auth header: no 'username' found. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83012, "Invalid auth header: no 'uri' found. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83014, "Invalid auth header: no 'realm' found. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83013, "Invalid auth header: no 'nonce' found. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83015, "Invalid auth header: no 'response' found. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83016, "Nonce is stale in received authorization. AuthID:{0}");

            // 83017 to 83024 follow one request from having an authorization header to its
            // outcome: success or failure at Debug, then one of four SIP responses at Trace. All
            // of them take the auth ID as {0}.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83017, "Processing request with authorization header. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83018, "Authentication error. No authentication result given. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83019, "Authentication succeeded. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83020, "Authentication failed. AuthID:{0}");
            // In SIP, 401 is the challenge sent by a registrar or user agent, 407 is the challenge
            // sent by a proxy, 403 refuses the request, and 503 reports the service as
            // unavailable.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83021, "Sending 401 Unauthorized. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83022, "Sending 407 Proxy Authentication. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83023, "Sending 403 Forbidden. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83024, "Sending 503 Service Unavailable. AuthID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83029, "Mid-dialog request with same none. AuthID:{0}");

            Common.LogManager.RegisterLogMessage(LogLevel.Error, 83025, "Invalid request authentication info given");

            
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83028, "Valid password sent in response field. AuthID:{0}");
            // 83026 is an Error, above the Warn used for a wrong digest in 83027, and it likewise
            // names only the auth ID.
            Common.LogManager.RegisterLogMessage(LogLevel.Error, 83026, "Cannot get MD5 response string. AuthID:{0}");
            // Only the auth ID is written at warn level; the received and computed digests are
            // kept out of ordinary logs.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83027, "Bad password given in response field or the client computed the response incorrectly. AuthID:{0}");

            // Registrar: 84000-84099
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 84000, "REGISTER request received. Expires:{0}, Contact:{1}");

            // Core: 83500-83999

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83500, "Session mode changed to {0}");
            // 83500 to 83502 record changes to core settings; 83502 prints the new dial plan
            // provider's name as {0} and its hash as {1}.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83501, "Default ring time changed to {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83502, "Dial plan provider changed. Name:{0}, Hash:{1}");
            // 83504 and 83506 both carry the caller, caller ID and dialed number, but 83504 puts
            // the new session ID in front as {0} and is at Trace, not Debug.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83504, "Session ID generated. SessionID:{0}, Caller:{1}, CallerID:{2}, Dialed:{3}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83506, "Routing call. Caller:{0}, CallerID:{1}, DialedNumber:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83503, "Dialed number was empty");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83520, "Retrieving destination from dial plan");
            // 83505 marks a dial plan lookup that stopped at its depth limit, as a Warn. A
            // detected loop is logged separately as 83509, at Error.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83505, "Maximum depth reached in the dial plan");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83511, "No destination found");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83521, "Destination retrieved from dial plan. Type:{0}");
            // The retrieval message has two forms: 83521 gives only the destination type, while
            // 83524 gives the extension ID, caller ID and dialed number.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83524, "Destination retrieved from dial plan. ExtensionID:{0}, CallerID:{1}, DialedNumber:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 83508, "Disconnecting call");
            Common.LogManager.RegisterLogMessage(LogLevel.Error, 83509, "Loop detected in dial plan");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83510, "No destination given for {0}");
            // 83507 and 83511 share the text "No destination found", but 83507 also prints the
            // destination as {0}, so search logs by code.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83507, "No destination found. Destination:{0}");

            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83512, "Cannot create call for callee. ExtensionID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Error, 83513, "Cannot create session (session already exists)");
            // 83514 reports the number of transferring sessions as {0}; 83515 and 83516 have no
            // placeholders and differ only in the kind of transfer.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83514, "Multiple transferring session exists. Count:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83515, "Blind transfer is not allowed between the transferee and target");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 83516, "Attended transfer is not allowed between the transferee and target");

            // 83517 and 83518 take the same four values in the same order: session ID, then
            // transferor, transferee and target.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83518, "Blind transferring. SessionID:{0}, Transferor:{1}, Transferee:{2}, Target:{3}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83517, "Attended transferring. SessionID:{0}, Transferor:{1}, Transferee:{2}, Target:{3}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83519, "Redirecting session. SessionID:{0}, Target:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83522, "Re-routing session. SessionID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 83523, "Redirected. Target:{0}");

            // Session: 85000-85999

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85000, "Session created. Caller:{0}, CallerID:{1}, Callee:{2}, DialedNumber:{3}, MasterID:{4}, ParentID:{5}, SessionMode:{6}, CreationMode:{7}, CallerLegID:{8}, CalleeLegID:{9}");
            // 85000 above has the most placeholders in the table, ten, from {0} to {9}, so
            // whatever logs it must supply ten values in that order.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85023, "Session started");
            // 85030 (state changing, Info) carries both the old and the new state, while 85029
            // (state changed, Debug) carries only the new one; a threshold of Info shows only the
            // first.
            Common.LogManager.RegisterLogMessage(LogLevel.Info, 85030, "State changing from {0} to {1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85029, "State changed to {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85032, "Ring duration updated. Duration:{0}");

            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85044, "Session ID is not set, generating new Session ID:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85045, "Ringing time elapsed");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85074, "Closing session (internal)");

            // 85046 to 85048 name the three ways a session can start, with an attended transfer, a
            // blind transfer or no transfer, and take no values.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85046, "Started with attended transfer");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85047, "Started with blind transfer");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85048, "Started without transfer");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85049, "{0} call has already ended");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85050, "Ring timer stopped");
            // 85051 prints the target P2P state and a start value; 85069 names what is changing as
            // {0} and its new event handling state as {1}.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85051, "Changing P2P state to {0}, start:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85069, "Changing {0} event handling state to {1}");
            // 85052 and 85053 are Info-level markers, (BEGIN) and (END), each wrapping one text
            // passed as {0}.
            Common.LogManager.RegisterLogMessage(LogLevel.Info, 85052, "(BEGIN) {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Info, 85053, "(END) {0}");

            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85066, "Changing relay subsession state to {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85067, "{0} subsession state changed {1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85068, "Relay call created for {0}");

            // 85061 is an Error whose {0} names the party that lacks a media description.
            Common.LogManager.RegisterLogMessage(LogLevel.Error, 85061, "{0} has no media description. Aborting call.");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85028, "Closed");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85058, "Attended transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85059, "Blind transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85027, "Performing attended transfer. Transferor:{0}, Transferee:{1}, Target:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85060, "Performing blind transfer. Transferor:{0}, Transferee:{1}, Target:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85024, "Accepting transfer");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85054, "Transfer accepted");
            // A failed accept is a Warn, while the two rejections that follow are Errors.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85055, "Cannot accept transfer: no transfer is in progress");
            Common.LogManager.RegisterLogMessage(LogLevel.Error, 85056, "Transfer rejected: another transfer is in progress");
            Common.LogManager.RegisterLogMessage(LogLevel.Error, 85057, "Attended transfer rejected: other session not found");

            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85025, "Rejecting transfer");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85026, "Notifying transfer state. State:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85062, "Setting transfer to {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85063, "Accepting {0} transfer");

            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85034, "Relay session created. Mode:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85035, "P2P session created");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85036, "Setting session to {0} mode");
            // Within 85034 to 85039 only 85037 is a Warn, and it carries the error text as {0};
            // 85034 logs the relay mode, and 85035 takes nothing.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85037, "P2P switch fail. Error:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85038, "Switching subsession to {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85039, "Unable to switch to relay. {0}");

            // The scheduler messages 85040, 85042 and 85043 take two values each, and 85041 takes
            // none.
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85040, "Task enqueued: {0} {1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85041, "Scheduler reseted");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85042, "Task finished: {0} {1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Trace, 85043, "Task executed: {0} {1}");

            // Third-party requests log a Debug message when requested and a Warn when refused.
            // 85004 adds the session state as {2}, and 85005 adds it as {1}.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85002, "Third-party transfer failed. Invalid target given. Transferor:{0}, Target:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85004, "Third-party blind transfer failed. The session is not in active state. Transferor:{0}, Target:{1}, State:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85003, "Third-party blind transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85005, "Third-party attended transfer failed. The session is not in active state. Target:{0}, State:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85006, "Third-party attended transfer failed. The other session does not exists. Target:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85007, "Third-party attended transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}, TargetSessionID:{3}");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85008, "Third-party hold requested");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85064, "Third-party hold failed. {0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85009, "Third-party unhold requested");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85065, "Third-party hold failed. {0}");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85033, "Third-party forward requested. Target:{0}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85010, "Third-party forward failed. Invalid target. Target:{0}");
            // 85011 refuses a forward unless the session is ringing and prints the current state
            // as {1}.
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85011, "Third-party forward failed. The session is not in ringing state. Target:{0}, State:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85012, "Third-party send DTMF requested. Key:{0}, Party:{1}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85013, "Third-party BYE requested");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85014, "Third-party session abort requested");
            // Each media connect or disconnect message takes the party, the receiver and the
            // receiver ID in that order, with success at Debug and failure at Warn; the sender
            // messages use the same three labels.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85015, "Audio receiver connected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85017, "Cannot connect audio receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85016, "Audio receiver disconnected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85018, "Cannot disconnect audio receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");

            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85019, "Audio sender connected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85020, "Cannot connect audio sender. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85021, "Audio sender disconnected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85022, "Cannot disconnect audio sender. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            // Video has only receiver messages, 85070 to 85073, in the same success and failure
            // pattern.
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85070, "Video receiver connected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85071, "Cannot connect video receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Debug, 85072, "Video receiver disconnected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            Common.LogManager.RegisterLogMessage(LogLevel.Warn, 85073, "Cannot disconnect Video receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");

            // Reached only when every registration above has returned; from here on
            // RegisterLogCodes does nothing.
            registered = true;
        }

        #endregion
    }
}
