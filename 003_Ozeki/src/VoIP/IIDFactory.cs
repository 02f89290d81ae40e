namespace Ozeki.VoIP
{
    /// <summary>
    /// Provides methods for creating strings which are neccessary for SIP dialogs and transaction.
    /// </summary>
    public interface IIDFactory
    {
        /// <summary>
        /// Creates the tags, Call-ID and branch values used for SIP dialogs and transactions.
        /// </summary>
        string CreateFromTag();
        string CreateToTag();
        string CreateCallID();
        string CreateBranch();
    }
}
