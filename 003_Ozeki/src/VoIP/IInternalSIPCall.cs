/*
 * IInternalSIPCall exposes a SIP call's dialog identifiers, its initial INVITE transaction ID, its
 * media description, a lock object, its dependency container and its state, scheduling, request
 * and event-queue helpers. IInternalSIPCallFactory creates outgoing session calls from a client
 * owner and dial parameters.
 */
using Ozeki.VoIP;
using Ozeki.Media;
using Ozeki.Common;


namespace Ozeki.VoIP
{
	public interface IInternalSIPCall
	{
        /// <summary>
        /// The pending dialog ID and the confirmed dialog ID are both nullable and settable.
        /// </summary>
        PendingDialogID? PendingDialogID { get; set; }
        DialogID? DialogID { get; set; }
        
        SIPCallBasicInfo BasicInfo { get; }
        TransactionID? InitialInviteTransactionID { get; set; }
        ILog Logger { get; }
        MediaDescription? MediaDescription { get; }
        object Sync { get; }

        string UserID { get; }
        DependencyContainer DependencyContainer { get; }
        CallStateManager CallStateManager { get; }
        CallRequestScheduler CallRequestScheduler { get; }
        CallRequestTaskContainer RequestContainer { get; }
        SIPCallRequestTaskContainer SIPRequestContainer { get; }
		CallEventQueue EventQueue { get; }
		CallState CallState { get; }

		void UpdateMediaDescription(MediaDescription mediaDescription);
		/// <summary>
		/// Returns a local contact address for an owner ID, or null.
		/// </summary>
		SIPAddress? CreateLocalContact(string ownerID);
        InviteArgs ConvertInviteHeaders(InviteHeaders headers);
    }

    internal interface IInternalSIPCallFactory
    {
        ISessionCall CreateOutgoingCall(IPBXSIPClient owner, DialParameters dialParams);
    }
}
