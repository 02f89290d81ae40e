/*
 * Outcome of an HTTP send as a status plus an optional message, which defaults to empty; ToString
 * renders it as "Status: Message".
 */
namespace Ozeki.Network;

public class HttpSendResult : EventArgs {
    public HttpSendStatus Status { get; private set; }
    public string Message { get; private set; }

    public HttpSendResult(HttpSendStatus codeType, string message = "") {
        Status = codeType;
        Message = message;
    }

    public override string ToString() {
        return string.Format("{0}: {1}", Status, Message);
    }
}
