using Ozeki.VoIP;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The interface of an extension object, instantiated by the running PBX.
    /// </summary>   
    public interface IExtension : IExtensionBase
    {
        /// <summary>
        /// Called when the PBX delivers an incoming call to this extension.
        /// </summary>
        void OnCalled(IPBXCall call, IncomingCallParams callParams);
    }
}
