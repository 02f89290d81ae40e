using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// If a call needs a license this object sends something to the given service category on the given endpoint.
    /// </summary>
    /// <remarks>
    /// The implementer must send only one message for one call to the given service to avoid cycles.
    /// </remarks>
    public interface ILicenseCallHandler
    {
        /// <summary>
        /// Raised when license handling for the call is complete.
        /// </summary>
        event EventHandler<EventArgs> Completed;
    }
}
