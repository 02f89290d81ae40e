namespace Ozeki.VoIP
{
    /// <summary>
    /// Indicates the error type that occurred during transaction processing.
    /// </summary>
    public enum TransactionErrorInfo
    {
        /// <summary>
        /// The transaction was processed successfully, no error happened.
        /// </summary>
        NO_ERROR,
        /// <summary>
        /// No response was received from the remote party within the given time.
        /// </summary>
        TIMEOUT,
        /// <summary>
        /// The request can not be sent to the remote party due to network issues.
        /// </summary>
        TRANSPORT_ERROR,
        /// <summary>
        /// The error can not be specified at this case.
        /// </summary>
        UNKNOWN
    }
}
