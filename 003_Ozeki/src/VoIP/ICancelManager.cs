using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Manager for terminate the SIP call and its dialog.    
    /// </summary>
    public interface ICancelManager
    {
        /// <summary> Occurs when a SIP CANCEL request is received. </summary>
        event EventHandler<CancelRequestArgs> CancelReceived;

        /// <summary> Sends a CANCEL request. </summary>
        bool SendCancel();

        /// <summary> Sends a CANCEL request. </summary>
        bool SendCancel(CancelRequestArgs args);
    }
}
