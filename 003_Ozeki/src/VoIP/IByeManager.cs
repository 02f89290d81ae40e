using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Manager for terminate the SIP call and its dialog.    
    /// </summary>
    public interface IByeManager
    {
        /// <summary>
        /// Notifies the list of the listeners about the received BYE SIP request.
        /// </summary>
        event EventHandler<ByeRequestArgs> ByeReceived;

        /// <summary> Sends a BYE request. </summary>
        bool SendBye();

        /// <summary> Sends a BYE request. </summary>
        bool SendBye(ByeRequestArgs args);
    }
}
