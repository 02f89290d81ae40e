namespace Ozeki.VoIP
{
    /// <summary>
    /// Indentifies the reason of the transaction termination.
    /// </summary>
    public enum TransactionTermination
    {
        /// <summary>
        /// Default value, since it comes first and is therefore zero. A field or array element of
        /// this type that was never assigned reads as Unknown, so the reason was never set.
        /// </summary>
        Unknown,
        /// <summary>
        /// The transaction was terminated because it has already received a response or the response timer has expired.
        /// If the transaction is a client transaction it means that it has received the final response to the request.
        /// If the transaction is a server transaction it means that the final response was sent and the confirmation of the response has received.
        /// </summary>
        Terminated,
        /// <summary>
        /// The transaction failed to complete in time
        /// </summary>
        TimedOut,
        /// <summary>
        /// The transaction was cancelled.
        /// </summary>
        Cancelled
    }
}
