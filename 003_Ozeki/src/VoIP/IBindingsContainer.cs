/*
 * Looks up the SIP extensions bound to an identity, or just counts them.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public interface IBindingsContainer
    {		
        int GetBindingsCount(SIPAddress identity);
        IEnumerable<ISIPExtension> GetBindings(SIPAddress identity);
	}
}
