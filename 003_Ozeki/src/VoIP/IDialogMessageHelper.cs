/*
 * Classifies requests and responses by their effect on a dialog, and builds a response to a
 * request with an optional reason phrase.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface IDialogMessageHelper
    {
        bool DoesCreateDialog(Response resp);
        bool DoesCreateDialog(Request req);
        bool IsTerminateRequest(SIPMessage msg);
        bool IsTargetRefreshRequest(MethodType method);
        Response GenerateResponse(Request req, ResponseCodes code, string? reason = null);
    }
}
