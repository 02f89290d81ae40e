/*
 * Exposes a call's dialog ID and pending dialog ID, both of them writable.
 */
namespace Ozeki.VoIP
{
    public interface ICallIdentifier
    {
        DialogID DialogID { get; set; }
        PendingDialogID PendingDialogID { get; set; }
    }
}
