using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A method-object interface. Usefull for sending instant messages.
    /// </summary>
    public interface IInstantMessageSenderUA
    {
        /// <summary>
        /// Sends a SIP instant message.
        /// </summary>
        /// <param name="uaInstance">Interface of the user agent.</param>
        /// <param name="message">The message of the SIP instant message.</param>
        /// <param name="transportInfo">A transport info instance. Used for the destination address of the sent sip message.</param>
        bool SendInstantMessage(IUserAgentInstance uaInstance, InstantMessage message, TransportInfo transportInfo);

        /// <summary>
        /// Sends a SIP instant message.
        /// </summary>
        /// <param name="uaInstance">Interface of the user agent.</param>
        /// <param name="dialogId">The identifier object for the related SIP dialog.</param>
        /// <param name="networkInfo">Network info usefull for the network connection.</param>
        /// <param name="content">The content of the sent message.</param>
        /// <param name="contentType">The type of the content.</param>
        bool SendInstantMessage(IUserAgentInstance uaInstance, DialogID? dialogId, TransportInfo networkInfo, string content, string contentType);
    }
}
