using System;
using Ozeki.VoIP;
using Ozeki.Network;
using Ozeki.Media;
using System.Collections.Generic;
using Ozeki.Common;


namespace Ozeki.VoIP
{
    /// <summary>
    /// Manages all the incoming and outgoing calls.
    /// </summary>
    public interface ICallManager
    {
        /// <summary>
        /// An optional dialplan provider; it may be null.
        /// </summary>
        IDialplanProvider? DialplanProvider { get; set; }
        /// <summary>
        /// Default ringing time for calls.
        /// </summary>
        int DefaultRingTime { get;  set; }
        SessionMode SessionMode { get; set; }
        IEnumerable<ISession> ActiveSessions { get; }
        ISessionContainer SessionContainer { get; }

        event EventHandler<VoIPEventArgs<ISession>>? SessionCreated;
        event EventHandler<VoIPEventArgs<ISession>>? SessionClosed;

        /// <summary>
        /// Routes an incoming call, when it is necessary.
        /// It must be used on the <see cref="CallState.Setup"/> -> <see cref="CallState.Ringing"/>.
        /// </summary>
        void RouteCall(IBaseCall caller);

        /// <summary>
        /// Overload for calls that already belong to a session.
        /// </summary>
        void RouteCall(ISessionCall caller);

        /// <summary>
        /// Routes an incoming call, when the certaing destination is specified.
        /// It must be used on the <see cref="CallState.Setup"/> -> <see cref="CallState.Ringing"/>.
        /// </summary>
        void RouteCall(IBaseCall caller, Destination destination);

        /// <param name="masterSessionID">A logger stream qualifier can be chosen by setting the parameter. Usefull for transfers. </param>
        /// <param name="parentSessionID">The parent session id of the current session.</param>
        /// <param name="sessionId">The sessionId of the current session.</param>
        /// <remarks>A logger stream qualifier can be chosen by setting the parameter. Usefull for transfers. </remarks>
        void RouteSessionCall(IBaseCall caller, string masterSessionID, string parentSessionID, string sessionId);
        /// <summary>
        /// Returns the destinations tried for the call with the given Call-ID, in the order they
        /// were tried.
        /// </summary>
        List<Destination> GetRoutingHistory(string callID);
    }
}
