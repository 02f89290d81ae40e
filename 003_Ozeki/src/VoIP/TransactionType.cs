namespace Ozeki.VoIP
{
    /// <summary>
    /// Identifies the type of the transaction based
    /// </summary>
    public enum TransactionType
    {
        /// <summary>
        /// A transaction that sends the request and receives the response
        /// </summary>
        ClientTransaction,
        /// <summary>
        /// A transaction that receives the request and sends the resposne
        /// </summary>
        ServerTransaction
    }
}
