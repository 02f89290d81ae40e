/*
 * Holds the settings of one SIP phone line together with the defaults they fall back to. The
 * protected constructor fills each setting from PhoneLineConfigurationDefaults and then runs
 * SetDefaults, which also replaces out-of-range numbers; the public constructor then stores the
 * account. Clone builds a new instance through that same setup before the copied values overwrite
 * it.
 */
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class PhoneLineConfiguration : ISIPClientConfiguration, ISIPConfiguration
    {
        public SIPAccount SIPAccount { get; set; }

        public string LocalAddress { get; set; }

        public int LocalPort { get; set; }

        public int LocalOutgoingTcpPort { get; set; }

        public TransportType TransportType { get; set; }

        public SRTPMode SRTPMode { get; set; }

        public int ExpirationTime { get; set; }

        public int RegisterBeforeExpires { get; set; }

        public INatConfiguration NatConfig { get; set; }

        public KeepAliveMode KeepAliveMode { get; set; }

        public int KeepAliveInterval { get; set; }

        public InboundCallHeaderMapping InboundCallMapping { get; set; }

        public IOutboundCallHeaderMapping OutboundCallMapping { get; set; }

        /// <summary>
        /// Implemented explicitly, so these two are reachable only through ISIPConfiguration.
        /// Subclasses change the outbound-proxy answer by overriding UseOutboundProxyAddress, while
        /// ExplicitIdentity is fixed at true.
        /// </summary>
        bool ISIPConfiguration.UseOutboundProxyAddress => UseOutboundProxyAddress();

        bool ISIPConfiguration.ExplicitIdentity => true;

        public bool PreferIPv6 { get; set; }

        protected PhoneLineConfiguration()
        {
            TransportType = PhoneLineConfigurationDefaults.TransportType;
            SRTPMode = PhoneLineConfigurationDefaults.SRTPMode;
            ExpirationTime = PhoneLineConfigurationDefaults.DefaultExpirationTime;
            RegisterBeforeExpires = PhoneLineConfigurationDefaults.RegisterBeforeExpires;
            NatConfig = PhoneLineConfigurationDefaults.NatConfig;
            KeepAliveMode = PhoneLineConfigurationDefaults.KeepAliveMode;
            InboundCallMapping = new InboundCallHeaderMapping();
            OutboundCallMapping = new OutboundCallHeaderMapping();
            // At this point KeepAliveInterval is still 0, so SetDefaults raises it to 60; the
            // other values were just taken from the defaults and pass its checks unchanged.
            this.SetDefaults();
        }

        public PhoneLineConfiguration(SIPAccount sipAccount):this()
        {
            SIPAccount = sipAccount;
        }

        /// <summary>
        /// The initializer values are assigned after the constructor's SetDefaults has run, so a
        /// copied value below the thresholds is kept as is. The same SIPAccount reference is passed
        /// to the clone.
        /// </summary>
        public virtual PhoneLineConfiguration Clone()
        {
            // NatConfig and OutboundCallMapping are shared with the clone, and only
            // InboundCallMapping is copied.
            var clone = new PhoneLineConfiguration(SIPAccount)
            {
                LocalAddress = LocalAddress,
                LocalPort = LocalPort,
                LocalOutgoingTcpPort = LocalOutgoingTcpPort,
                TransportType = TransportType,
                SRTPMode = SRTPMode,
                ExpirationTime = ExpirationTime,
                RegisterBeforeExpires = RegisterBeforeExpires,
                NatConfig = NatConfig,
                KeepAliveMode = this.KeepAliveMode,
                KeepAliveInterval = KeepAliveInterval,
                InboundCallMapping = InboundCallMapping.Clone(),
                OutboundCallMapping = OutboundCallMapping,
                PreferIPv6 = PreferIPv6
            };
            return clone;
        }
        protected virtual bool UseOutboundProxyAddress()
        {
            return true;
        }

    }

    public static class SIPClientConfigurationEx
    {
        public static void SetDefaults(this PhoneLineConfiguration config)
        {
            // Zero or negative counts as unset in each check; for example, an ExpirationTime of -1
            // becomes 3600.
            if (config.RegisterBeforeExpires <= 0)
                config.RegisterBeforeExpires = PhoneLineConfigurationDefaults.RegisterBeforeExpires;

            if (config.ExpirationTime <= 0)
                config.ExpirationTime = PhoneLineConfigurationDefaults.DefaultExpirationTime;

            if (config.NatConfig == null)
                config.NatConfig = PhoneLineConfigurationDefaults.NatConfig;

            // An interval of 5 or less, including 0, is replaced with 60; an interval of 6 is
            // kept.
            if (config.KeepAliveInterval <= 5)
                config.KeepAliveInterval = PhoneLineConfigurationDefaults.KeepAliveInterval;
        }
    }

    public static class PhoneLineConfigurationDefaults
    {
        public static TransportType TransportType
        {
            get
            {
                return TransportType.Udp;
            }
        }
        public static SRTPMode SRTPMode
        {
            get
            {
                return SRTPMode.None;
            }
        }

        public static int DefaultExpirationTime => 3600;

        public static int RegisterBeforeExpires => 30;

        public static INatConfiguration NatConfig
        {
            get
            {
                // Each read builds a new NatConfiguration, so configurations that take this
                // default get separate instances.
                return new NatConfiguration(NatTraversalMethod.None);
            }
        }

        public static KeepAliveMode KeepAliveMode
        {
            get
            {
                return KeepAliveMode.NONE;
            }
        }

        public static int KeepAliveInterval
        {
            get
            {
                return 60;
            }
        }

        public static int LocalPort
        {
            get
            {
                // The constructor does not apply this default; LocalPort starts at 0 in any case
                // as the int default.
                return 0;
            }
        }
    }
}
