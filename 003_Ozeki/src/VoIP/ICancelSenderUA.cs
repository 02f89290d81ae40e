namespace Ozeki.VoIP
{
    /// <summary>
    /// Defines the functions used by the <see cref="ICancelManager"/> to send SIP messages and listen to other events.
    /// </summary>
    /// <remarks>
    /// Used internally by the <see cref="ICancelManager"/> implementations.
    /// </remarks>
    public interface ICancelSenderUA
    {  
        /// <summary> Sends a CANCEL request. </summary>
        bool SendCancel(TransactionID transactionID, CancelRequestArgs args);
    }
}
