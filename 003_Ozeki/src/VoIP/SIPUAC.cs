/*
 * The client-side user agent for one phone line. Its constructor builds the transport, register,
 * options, instant message, subscribe, call and keep-alive managers around one shared argument
 * object. It also exposes the register, options and instant message managers to its own container
 * as receivers. Registration state changes are watched so that a connection error removes the
 * transport. Recognize decides under the shared lock whether an incoming request belongs to this
 * client, and Close shuts the managers down in a fixed order.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPUAC : UserAgentInstance, ISIPUAC
    {
        private SIPUAManagerBaseArgs _parameters;

        public ITransportManager Transport
        {
            get;  private set;
        }

        public IRegisterManager Register
        {
            get;  private set;
        }

        public IOptionsManager Options
        {
            get; private set;
        }
        
        public IInstantMessageManager InstantMessaging
        {
            get; private set;
        }

        public IKeepAliveManager KeepAliveManager
        {
            get; private set;
        }

        public ISIPClientConfiguration Config
        {
            get; private set;
        }

        public ISourceIdentifier SourceIdentifier { get; set; }

        public ISubscribeManager Subscribe
        {
            get; private set;
        }

        /// <summary>The calls of the client.</summary>
        public PhoneCallManager Calls
        {
            get; private set;
        }

        public SIPUAC(SIPUACInstanceInfo instanceInfo, SIPClientNetworkInfo networkInfo, PhoneLineConfiguration config, DependencyContainer container)
            :base(instanceInfo,config)
        {
            this.Config = config;
            this.SourceIdentifier = new VoIP.DefaultSourceIdentifier();

            // One args object, holding this client, its CSeq sequencer, logger and container, is
            // passed to every manager.
            _parameters = new SIPUAManagerBaseArgs(this, this.CSequencer, this.Logger, container);
            this.Transport = new TransportManager(_parameters, networkInfo, config);

            // When registration is not required, a NoRegisterManager fills Register, so Register
            // is never null and the handler below can always attach.
            if (config.SIPAccount.RegistrationRequired)
                this.Register = new RegisterManager(_parameters, config, this.Transport);
            else
                this.Register = new NoRegisterManager(_parameters, transportManager: this.Transport);

            Register.RegStateChanged += Register_RegStateChanged;
    
            // The lambdas read the property when they are resolved, not when they are registered.
            this.OwnContainer.AddDependency<IRegisterReceiver>(() => Register, true);
            this.Options = new OptionsManager(_parameters);
            this.OwnContainer.AddDependency<IOptionsReceiver>(() => Options, true);
            this.InstantMessaging = new InstantMessageManager(_parameters);
            this.OwnContainer.AddDependency<IInstantMessageReceiver>(() => { return InstantMessaging; }, true);
            
            Subscribe = new SubscribeManager(_parameters);
            this.Calls = new PhoneCallManager(_parameters);
            // Created after Register and Options because it takes both.
            this.KeepAliveManager = new KeepAliveManager(_parameters, config, this.Register, this.Options);
            LogManager.LogWithCode(this.Logger, ErrorCode.UasCreated, config.TransportType, config.ExpirationTime, config.NatConfig.TraversalMethodType, config.NatConfig.AutoDetect,
                config.KeepAliveMode, config.KeepAliveInterval);
        }

        private void Register_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            // Only ConnectionError triggers removal; other errors leave the transport in place.
            if (e.Error == RegError.ConnectionError)
            {
                this.Transport.Remove();
            }
        }

        public override bool Recognize(Request req)
        {
            // This is the lock from the shared args, so recognition cannot interleave with other
            // code that holds it.
            lock (_parameters.Sync)
            {
                if (!InstanceInfo.IsActive)
                    return false;

                // An inactive instance, or a null identifier (the property is publicly settable),
                // rejects every request.
                if (SourceIdentifier == null)
                    return false;

                SIPRequestInfo sipmsg = req.FromRequest();
                return SourceIdentifier.Identify(InstanceInfo, sipmsg);
            }
        }

        public override SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            if (dialInfo.SIPDialed != null)
                return dialInfo.SIPDialed;

            // Without a SIP address, the dialed string is combined with the address of this
            // client's identity.
            return new SIPAddress(dialInfo.Dialed, this.InstanceInfo.Identity.Address);
        }

        /// <summary>
        /// Calls close before the transport, and the state handler is detached before
        /// Register.Close, so state changes raised while closing no longer reach
        /// Register_RegStateChanged.
        /// </summary>
        public override void Close()
        {
            this.Calls.Close();
            this.Transport.Close();
            Register.RegStateChanged -= Register_RegStateChanged;
            Register.Close();
            this.KeepAliveManager.Close();
            LogManager.LogWithCode(Logger, ErrorCode.UacClosed);
            base.Close();
        }
    }
}
