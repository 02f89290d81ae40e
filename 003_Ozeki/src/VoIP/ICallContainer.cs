using System;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Keeps the calls of the application instance and raises an event when a call is added or
    /// removed.
    /// </summary>
    public interface ICallContainer
    {
        event EventHandler<VoIPEventArgs<ISessionCall>> CallAdded;
        event EventHandler<VoIPEventArgs<ISessionCall>> CallRemoved;

        /// <summary> A collection of the SIP call objects of the current application instance. </summary>
        IEnumerable<ISessionCall> Calls { get; }
    }
}
