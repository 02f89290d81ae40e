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
    /// A SIP phone that is an extension of the PBX: the PBX calls it at its address.
    /// </summary>
    public interface ISIPClientExtension : ISIPExtension, IPBXSIPClient
    {
    }

    /// <summary>
    /// The settings of a SIP trunk: its extension ID and the SIP address the PBX calls it at.
    /// </summary>
    public class SIPExtensionConfiguration
    {
        /// <summary>Creates the settings of the trunk at the address.</summary>
        public SIPExtensionConfiguration(string extensionID, SIPAddress address)
        {
            ExtensionID = extensionID;
            Address = address;
        }

        /// <summary>The trunk's extension ID, which the dial plan routes to.</summary>
        public string ExtensionID { get; private set; }

        /// <summary>Where the PBX calls the trunk.</summary>
        public SIPAddress Address { get; private set; }
    }

    /// <summary>
    /// Creates the PBX's SIP extensions (trunks and phones, each called at its address) and adds
    /// them to or removes them from the extensions the calls are routed to.
    /// </summary>
    public class SIPExtensionFactory : IExtensionFactory
    {
        private readonly ExtensionContainer _extensions;

        /// <summary>Creates the factory of the extension container.</summary>
        public SIPExtensionFactory(ExtensionContainer extensions)
        {
            _extensions = extensions;
        }

        /// <summary>The trunk of the settings.</summary>
        public ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config)
        {
            return new SIPClientExtension(config.ExtensionID, config.Address);
        }

        /// <summary>Adds the trunk; false if its ID is taken.</summary>
        public bool RegisterSIPTrunk(ISIPExtension extension)
        {
            return _extensions.TryAddExtension(extension);
        }

        /// <summary>Removes the trunk; false if it was not there.</summary>
        public bool UnregisterSIPTrunk(ISIPExtension extension)
        {
            return _extensions.TryRemoveSIPExtension(extension);
        }

        /// <summary>The phone of the line settings, called at their account's address; null when they hold no account.</summary>
        public ISIPClientExtension CreateSIPClientExtension(string extensionID, PhoneLineConfiguration config)
        {
            if (string.IsNullOrEmpty(extensionID) || config?.SIPAccount == null)
                return null;
            return new SIPClientExtension(extensionID, config.SIPAccount.AsSIPAddress(config.TransportType));
        }

        /// <summary>Adds the phone; false if its ID is taken.</summary>
        public bool RegisterSIPClientExtension(ISIPClientExtension client)
        {
            return client != null && _extensions.TryAddExtension(client);
        }

        /// <summary>Removes the phone; false if it was not there.</summary>
        public bool UnregisterSIPClientExtension(ISIPClientExtension client)
        {
            return client != null && _extensions.TryRemoveSIPExtension(client);
        }

        /// <summary>How many added SIP extensions the identity (user name, host and port) calls.</summary>
        public int GetRegistrationCount(SIPAddress identity)
        {
            return GetRegistrations(identity).Count();
        }

        /// <summary>The added SIP extensions at the identity (user name, host and port).</summary>
        public IEnumerable<ISIPExtension> GetRegistrations(SIPAddress identity)
        {
            return _extensions.GetExtensions().OfType<ISIPClientExtension>()
                .Where(client => client.InstanceInfo?.Identity?.PartiallyEquals(identity) == true).ToList();
        }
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
