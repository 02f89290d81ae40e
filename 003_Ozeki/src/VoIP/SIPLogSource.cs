/*
 * Registers the SIP stack's log codes with LogManager, each with a level and a format template,
 * and shortens Call-IDs for compact display. The static registered flag makes every call after the
 * first complete one return at once. Templates use numbered placeholders, so code that logs an
 * entry must pass as many arguments as its template has. Codes 30009 and 30007 also feed
 * InternalSIPMessageLogger, which turns them into SIPMessageReceived and SIPMessageSent events.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Log codes in the SIP stack.
    /// </summary>
    public static class SIPLogSource
    {
        /// <summary>
        /// Static, so it is shared by every caller; it turns true only after the whole list has
        /// been registered.
        /// </summary>
        static bool registered;

        /// <summary>
        /// Returns compact call ID.
        /// </summary>
        public static string GetCompactCallID(string callID)
        {
            // Keeps at most the first seven characters, e.g. a1b2c3d4e5 becomes a1b2c3d; shorter
            // IDs come back unchanged and a null callID throws on Length.
            string shortCallID = callID;
            if (callID.Length > 7)
            {
                shortCallID = callID.Substring(0, 7);
            }
            return shortCallID;
        }

        /// <summary>
        /// Registers all the log codes used by the SIP stack.
        /// </summary>
        public static void RegisterLogCodes()
        {
            // Skips LogManager entirely once the list has been registered.
            if (registered) return;

            // A bare {0} template writes the supplied text as the whole message.
            LogManager.RegisterLogMessage(LogLevel.Debug, 31502, "{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30000, "Client SIP transport created: {0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30001, "Server SIP transport created: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30002, "SIP transport connected. Success:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30003, "SIP transport removed: {0}, Success:{1}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30004, "SIP transports closed");
            // Takes five arguments, {0} through {4}: two for the remote end, two for the local end
            // and one for the protocol.
            LogManager.RegisterLogMessage(LogLevel.Info, 30005, "SIP connection received. from {0}:{1}, Local:{2}:{3}, Protocol:({4})");
            LogManager.RegisterLogMessage(LogLevel.Error, 30006, "Cannot listen SIP port on {0} {1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30011, "Invalid SIP message received from {0}:{1} ({2}), Message:{3}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30012, "Could not parse SIP message: {0}");
            // Protocol level with a bare {0}; SIPMessageLogger.Start attaches at Protocol level,
            // and its internal logger raises SIPMessageReceived for this code with the message
            // text.
            LogManager.RegisterLogMessage(LogLevel.Protocol, 30009, "{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30010, "SIP message received from {0}:{1} ({2}): \r\n{3}");
            // Sending counterpart of 30009: the internal logger raises SIPMessageSent for this
            // code.
            LogManager.RegisterLogMessage(LogLevel.Protocol, 30007, "{0}");
            // Debug-level companion with four arguments; the message text follows a line break.
            LogManager.RegisterLogMessage(LogLevel.Debug, 30008, "Sending SIP message to {0}:{1} ({2}): \r\n{3}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30013, "SIP message manipulator set: {0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30014, "SDP message manipulator set: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30015, "Outgoing SIP message modified. Original:{0}. Modified:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30016, "Outgoing SDP modified. Original:{0}. Modified:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30018, "Incoming SIP message modified. Original:{0}. Modified:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30017, "Incoming SDP modified. Original:{0}. Modified:{1}");
            LogManager.RegisterLogMessage(LogLevel.Error, 30019, "Unhandled exception: {0} {1} {2}");
            // Most transaction-level codes from here take TID as their only argument.
            LogManager.RegisterLogMessage(LogLevel.Warning, 30500, "Message has been discarded. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 30501, "Received response was unhandled. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 30502, "Received request was unhandled. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 30505, "No transaction found when sending response. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 30506, "No server transaction found when sending SIP response. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30507, "Error while sending request. Client transaction already exists. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30508, "Invite client transaction created");
            LogManager.RegisterLogMessage(LogLevel.Info, 30509, "Non-Invite client transaction created");
            LogManager.RegisterLogMessage(LogLevel.Info, 30510, "Invite server transaction created");
            LogManager.RegisterLogMessage(LogLevel.Info, 30511, "Non-Invite server transaction created");
            LogManager.RegisterLogMessage(LogLevel.Info, 30512, "State changed. State:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30513, "Sending SIP message from transaction: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30514, "Transaction received SIP message: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30515, "Sending ACK to response {0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 30503, "Transaction terminated");
            LogManager.RegisterLogMessage(LogLevel.Info, 30504, "Transaction error occurred: {0}");
            // Passes the Call-ID instead, since no TID was found.
            LogManager.RegisterLogMessage(LogLevel.Warning, 30516, "No transaction ID found in received SIP message. Call-ID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 30517, "Pass message to TU. Message:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 30518, "Could not send SIP message to remote host. RemoteAddress:{0}, RemotePort:{1}, Protocol:{2}, Message:{3}");
            LogManager.RegisterLogMessage(LogLevel.Error, 31000, "Error while creating UAS dialog. Contact address not found. TID: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 31001, "Error while creating UAC dialog. Contact address not found. TID: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 31002, "Mid-dialog response received to a terminated dialog. TID: {0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 31003, "Dialog created (UAC). Status code:{0}, State:{1}");
            LogManager.RegisterLogMessage(LogLevel.Info, 31004, "Dialog created (UAS). Status code:{0}, State:{1}");
            LogManager.RegisterLogMessage(LogLevel.Info, 31005, "State changed from {0} to {1}");
            LogManager.RegisterLogMessage(LogLevel.Info, 31006, "Dialog terminated. Reason:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31011, "Local CSeq increased to {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31014, "Remote CSeq changed to {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31008, "Processing incoming request: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31007, "Processing incoming response: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31010, "Processing outgoing request: {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31009, "Processing outgoing response: {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 31012, "Invalid contact in response");
            // Three arguments: the stored remote CSeq, the request method and the CSeq of the
            // received request.
            LogManager.RegisterLogMessage(LogLevel.Warning, 31013, "Received request CSeq is less than previous. RemoteCSeq:{0}, RequestMethod:{1}, RequestCSeq:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31500, "Processing received SIP message. TID:{0}, Handler:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 31501, "Message not handled. TID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 31503, "Incoming call received. CallID:{0}, CSeq:{1}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 31510, "Cannot find dialog for REFER request. CallID:{0}, CSeq:{1}");
            // The third argument reports how many Refer-To headers were found.
            LogManager.RegisterLogMessage(LogLevel.Warning, 31511, "SIP message contained zero or more Refer-To headers. CallID:{0}, CSeq:{1}, Count:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 31512, "Invalid AddrSpec in Refer-To header. CallID:{0}, CSeq:{1}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 31513, "Call not found to received REFER request. CallID:{0}, CSeq:{1}");
            // Has no placeholder, so it is logged without arguments.
            LogManager.RegisterLogMessage(LogLevel.Error, 31514, "Call was not handled. Invite receiver is not specified.");
            LogManager.RegisterLogMessage(LogLevel.Error, 31515, "Cannot find original request for CANCEL request. CSeq:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 31516, "Non-INVITE request found for CANCEL request. CSeq:{0}");

            // Set last, so if any registration above throws, the flag stays false and the next
            // call runs the whole list again.
            registered = true;
        }
    }
}
