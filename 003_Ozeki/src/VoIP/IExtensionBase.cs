/*
 * Minimal extension with an ID, a type string and a message callback.
 */
using System;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    public interface IExtensionBase
    {
        string ExtensionID { get; }
        string Type { get; }
        void OnMessageReceived(Message message);        
    }
}
