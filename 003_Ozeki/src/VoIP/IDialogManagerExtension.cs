
namespace Ozeki.VoIP
{
    /// <summary>
    /// Dialog rules that a method extension supplies.
    /// </summary>
    public interface IDialogManagerExtension
    {
        bool DoesCreateDialog(Request req);
        bool IsTargetRefreshRequest(MethodType method);
        bool DoesEstablishDialog(Response resp);

        // set to public to be able to use in the Extension classes,
        // not available in the repository
        bool IsAppropriateMessage(SIPMessage msg);
        /// <summary>
        /// Returns true when the message ends the dialog.
        /// </summary>
        bool IsDialogTerminateRequest(SIPMessage msg);
    }
}
