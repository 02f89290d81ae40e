using Ozeki.Media;
using Ozeki.Network;
using Ozeki.Common;


namespace Ozeki.VoIP
{
    /// <summary>
    /// Core SIP data and callbacks that the managers of a call depend on.
    /// </summary>
    public interface IBaseSIPCall : ICallIdentifier
    {
        /// <summary> Information about the call. </summary>
        SIPCallBasicInfo BasicInfo { get; }
        /// <summary>
        /// Nonce for digest authentication on this call; it may be null.
        /// </summary>
        string? Nonce { get; set; }

        /// <summary> Gets the appropriate manager of the call by the type of <paramref name="T"/> </summary>
        /// <remarks>
        /// Used internally.
        /// </remarks>
        T? GetManager<T>() where T : class;
        /// <summary> Sets the <see cref="SIPDialog"/> of this SIP call. </summary>
        /// <remarks>
        /// Used internally.
        /// </remarks>
        /// <param name="dialog"> The dialog. </param>
        void SetDialog(ISIPDialog dialog);


        /// <summary> This function is called when we are informed about the termination of a transaction.
        /// (Normal termination, timeout, or transport error.) </summary>
        void OnTransactionTerminated(Request request, TransactionTermination transactionTermination);

        /// <summary>
        /// This method is called if US do not receive a response properly to our request.
        /// </summary>
        void OnTransactionError(Request request);

        /// <summary>
        /// Handles the event that tells that we have restarted an outgoing request with a new authentication.
        /// </summary>
        void OnOutgoingRequestAuthenticated(AuthRequestEventArgs e);

        /// <summary>
        /// Handles the event that one of our request or reinvite is rejected by other party.
        /// </summary>        
        void OnErrorOccurred(CallError callError, string reason);
    }
}
