using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An extension the PBX reaches by SIP.
    /// </summary>
    public interface ISIPExtension : IExtensionBase
    {
    }

    /// <summary>
    /// The extensions of the PBX, by their IDs (case-insensitive); the call router looks them up
    /// here and writes the destinations it tried into the routing history.
    /// </summary>
    public class ExtensionContainer : IExtensionContainer, IRoutingContainer
    {
        private readonly Dictionary<string, IExtensionBase> _extensions = new Dictionary<string, IExtensionBase>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates the container writing into the routing history.</summary>
        public ExtensionContainer(RoutingHistory routingHistory)
        {
            RoutingHistory = routingHistory;
        }

        /// <inheritdoc />
        public RoutingHistory RoutingHistory { get; private set; }

        /// <inheritdoc />
        public event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionAdded;

        /// <inheritdoc />
        public event EventHandler<VoIPEventArgs<IExtensionBase>> ExtensionRemoved;

        /// <summary>Adds the extension; false if its ID is taken.</summary>
        public bool TryAddExtension(IExtensionBase extension)
        {
            lock (_extensions)
            {
                if (!_extensions.TryAdd(extension.ExtensionID, extension))
                    return false;
            }
            ExtensionAdded?.Invoke(this, new VoIPEventArgs<IExtensionBase>(extension));
            return true;
        }

        /// <summary>Removes the extension; false if it was not there.</summary>
        public bool TryRemoveExtension(IExtensionBase extension)
        {
            lock (_extensions)
            {
                if (!_extensions.TryGetValue(extension.ExtensionID, out var held) || held != extension)
                    return false;
                _extensions.Remove(extension.ExtensionID);
            }
            ExtensionRemoved?.Invoke(this, new VoIPEventArgs<IExtensionBase>(extension));
            return true;
        }

        /// <summary>Removes the SIP extension; false if it was not there.</summary>
        public bool TryRemoveSIPExtension(ISIPExtension extension)
        {
            return TryRemoveExtension(extension);
        }

        /// <summary>The extension of the ID, or null.</summary>
        public IExtensionBase GetExtension(string userName)
        {
            lock (_extensions)
                return userName != null && _extensions.TryGetValue(userName, out var extension) ? extension : null;
        }

        /// <summary>All the extensions.</summary>
        public List<IExtensionBase> GetExtensions()
        {
            lock (_extensions)
                return _extensions.Values.ToList();
        }

        /// <summary>True when the SIP extension is here.</summary>
        public bool Contains(ISIPExtension extension)
        {
            lock (_extensions)
                return _extensions.Values.Contains(extension);
        }

        /// <summary>Removes every extension.</summary>
        public void Clear()
        {
            foreach (var extension in GetExtensions())
                TryRemoveExtension(extension);
        }
    }
}
