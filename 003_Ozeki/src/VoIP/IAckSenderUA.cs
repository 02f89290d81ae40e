using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Defines the functions used by the <see cref="IAckManager"/>'s to send SIP messages.
    /// </summary>
    /// <remarks>
    /// Used internally by the <see cref="IAckManager"/> implementations.
    /// </remarks>
    public interface IAckSenderUA
    {
        /// <summary> Sends an ACK request. </summary>
        Request SendACK(Request invite, DialogID dialogID, MediaDescription? answer);
    }
}
