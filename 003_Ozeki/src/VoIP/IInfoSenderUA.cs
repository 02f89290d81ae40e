using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Sends an INFO request within a dialog.
    /// </summary>
    public interface IInfoSenderUA
    {
        /// <summary> Sends an INFO request. </summary>
        bool SendINFORequest(IUserAgentInstance owner, DialogID dialogID, InfoData data);
    }
}
