using Ozeki.VoIP;


namespace Ozeki.VoIP
{
    /// <summary>
    /// A base interface for both the incoming and the outgoing calls.    
    /// <remarks>    
    /// If you want to use the ICall objects, use the ICall interface.
    /// </remarks>
    /// </summary>
    public interface IBaseCall : IOzBaseCall
    {
        /// <summary>
        /// The endpoint of the current SIP call.
        /// </summary>        
        IExtensionBase Owner { get; }

        /// <summary>
        /// A dialinfo object of the current SIP call.
        /// </summary>        
        DialInfo DialInfo { get; }
        
    }
}
