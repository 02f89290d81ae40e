/*
 * Reasons a dialog can end; Normal is zero and so the default.
 */
namespace Ozeki.VoIP
{
    public enum DialogTerminationReason
    {
        Normal,
        Timeout,
        ConnectionError,
        UnknownError
    }
}
