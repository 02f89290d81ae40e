
namespace Ozeki.VoIP
{
    /// <summary>
    /// Defines the functions used by the <see cref="IByeManager"/>'s to send SIP messages.
    /// </summary>
    public interface IByeSenderUA
    {
        /// <summary> Send a BYE request. </summary>
        bool SendBye(IUserAgentInstance owner, DialogID dialogID, SIPCallBasicInfo callDetails, ByeRequestArgs args);
    }
}
