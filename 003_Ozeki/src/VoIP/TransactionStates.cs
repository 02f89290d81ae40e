using Ozeki;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents the different states of a SIP Transaction.
    /// A message sent from one SIP entity to another is a transaction.
    /// </summary>
    [DoNotObfuscate]
    public enum TransactionStates
    {
        /// <summary>
        /// CALLING state indicates that the transaction was just created and the transaction entity sent the request to the receiver
        /// </summary>
        CALLING,
        /// <summary>
        /// TRYING is used when a client transaction sent the request but there were no reply from the other party
        /// </summary>
        TRYING,
        /// <summary>
        /// The transaction received a 1xx response (not 100 Trying)
        /// </summary>
        PROCEEDING,
        /// <summary>
        /// Completed is the state of the transaction if the transaction receives a non-2xx final response
        /// </summary>
        COMPLETED,
        /// <summary>
        /// The transaction is in TERMINATED state only if it received the response to the request or the transaction timeouts
        /// </summary>
        TERMINATED,
        /// <summary>
        /// The transaction received an ACK request to the non-2xx response.
        /// This state is used by INVITE transactions only
        /// </summary>
        CONFIRMED,
        /// <summary>
        /// The transaction received 2xx final response
        /// </summary>
        ACCEPTED
    }
}
