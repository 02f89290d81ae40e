/*
 * Registry of extensions. Adding and removing report success as a bool, with a separate removal
 * path for SIP extensions. Lookup is by user name and may return null, GetExtensions returns a
 * List, and events announce additions and removals.
 */
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public interface IExtensionContainer
    {
        event System.EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionAdded;
        event System.EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionRemoved;

        bool TryAddExtension(IExtensionBase extension);
        bool TryRemoveExtension(IExtensionBase extension);
        bool TryRemoveSIPExtension(ISIPExtension extension);
        IExtensionBase? GetExtension(string userName);
        List<IExtensionBase> GetExtensions();

        bool Contains(ISIPExtension extension);
        void Clear();
    }
}
