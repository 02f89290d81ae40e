/*
 * Holds NAT traversal settings: the traversal method, the STUN server, auto-detection and a static
 * public address. All constructors funnel into one that supplies a default STUN server from
 * FixedAddresses when no address is given, unless the method is None or Manual. Equality compares
 * the settings value by value, so two separately built configurations with the same settings are
 * equal.
 */
using System;

namespace Ozeki.Network;

/// <summary>
/// Used to encapsulate the NAT configuration.
/// </summary>
public class NatConfiguration : INatConfiguration, IEquatable<INatConfiguration> {
    /// <summary>
    /// NAT traversal method.
    /// </summary>
    public NatTraversalMethod TraversalMethodType { get; set; }

    /// <summary>
    /// The server used by the NAT traversal method.
    /// </summary>
    public NatRemoteServer StunServer { get; set; }

    /// <summary>
    /// Used to automatic detect the existence of NAT.
    /// </summary>
    public bool AutoDetect { get; set; }

    /// <summary>
    /// Static public address.
    /// </summary>
    public string StaticPublicAddress { get; set; }
    /// <summary>
    /// Gets a flag which indicates whether a NAT traversal method is set.
    /// </summary>
    public bool UseNat => TraversalMethodType != NatTraversalMethod.None;

    /// <summary>
    /// Setting the address always replaces StunServer with a new NatRemoteServer, even when the
    /// value is null.
    /// </summary>
    public string StunServerAddress {
        get {
            if (StunServer == null) {
                return null;
            }
            return StunServer.Address;
        }
        set => StunServer = new NatRemoteServer(value);
    }

    /// <summary>
    /// This form selects STUN with the default server and turns auto-detection on. The shortcuts
    /// that take a method leave auto-detection off, while the static-address form passes its
    /// autoDetect argument through.
    /// </summary>
    public NatConfiguration() : this(NatTraversalMethod.STUN, string.Empty, true) {
    }

    public NatConfiguration(NatTraversalMethod methodType) : this(methodType, null) {
    }

    public NatConfiguration(NatTraversalMethod methodType, string stunServerAddress) : this(methodType, stunServerAddress, false) {
    }

    public NatConfiguration(string staticPublicIP, bool autoDetect) : this(NatTraversalMethod.Manual, string.Empty, autoDetect) {
        StaticPublicAddress = staticPublicIP;
    }

    public NatConfiguration(NatTraversalMethod methodType, string stunServerAddress, bool autoDetect) {
        TraversalMethodType = methodType;
        AutoDetect = autoDetect;
        if (string.IsNullOrEmpty(stunServerAddress)) {
            switch (methodType) {
                case NatTraversalMethod.None:
                case NatTraversalMethod.Manual:
                    break;
                default:
                    StunServer = new NatRemoteServer(FixedAddresses.StunServer);
                    break;
            }
        }
        else {
            StunServer =new NatRemoteServer(stunServerAddress);
        }
    }

    /// <summary>
    /// Starts from the default configuration and then overwrites every property, so the default
    /// server is discarded. The clone shares the same StunServer object rather than a copy.
    /// </summary>
    public NatConfiguration Clone() {
        return new NatConfiguration {
            AutoDetect = AutoDetect,
            StaticPublicAddress = StaticPublicAddress,
            StunServer = StunServer,
            TraversalMethodType = TraversalMethodType
        };
    }

    /// <summary>
    /// The argument must not be null, because its members are read directly; the object overload
    /// screens out null. A null StunServer equals only another null StunServer.
    /// </summary>
    public bool Equals(INatConfiguration other) {
        if (AutoDetect != other.AutoDetect) {
            return false;
        }
        if (StaticPublicAddress != other.StaticPublicAddress) {
            return false;
        }
        if (StunServer != null) {
            if (other.StunServer == null) {
                return false;
            }
            if (!StunServer.Equals(other.StunServer)) {
                return false;
            }
        }
        if (StunServer == null && other.StunServer != null) {
            return false;
        }
        if (TraversalMethodType != other.TraversalMethodType) {
            return false;
        }
        return true;
    }

    public override bool Equals(object obj) {
        if (!(obj is INatConfiguration cfg)) {
            return false;
        }
        return Equals(cfg);
    }
}
