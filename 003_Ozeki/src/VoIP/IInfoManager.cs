using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Extension manager for SIP INFO requests and responses.
    /// </summary>
    public interface IInfoManager
    {
        /// <summary> Occurs when a SIP INFO response is received. </summary>
        event EventHandler<SIPInfoResponse> ResponseReceived;

        /// <summary> Occurs when a SIP INFO request is received. </summary>
        event EventHandler<InfoRequestArgs>? InfoReceived;

        /// <summary> Sends a SIP INFO request. </summary>
        bool SendInfo(InfoRequestArgs args);

        /// <summary> Sends a SIP INFO response. </summary>
        void SendResponse(SIPInfoResponse args);
    }
}
