/*
 * Creates, registers and unregisters two kinds of SIP extension, trunks and client extensions;
 * client creation may return null. Registration counts and lists are queried per SIPAddress
 * identity, mirroring the count and list pair in IBindingsContainer.
 */
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;


namespace Ozeki.VoIP
{
    public interface IExtensionFactory
    {
        ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config);
        bool RegisterSIPTrunk(ISIPExtension extension);        
        bool UnregisterSIPTrunk(ISIPExtension extension);

        ISIPClientExtension? CreateSIPClientExtension(string extensionID, PhoneLineConfiguration config);
        bool RegisterSIPClientExtension(ISIPClientExtension client);
        bool UnregisterSIPClientExtension(ISIPClientExtension client);

        int GetRegistrationCount(SIPAddress identity);
        IEnumerable<ISIPExtension> GetRegistrations(SIPAddress identity);
    }
}
