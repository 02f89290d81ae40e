/*
 * Decorator over another ISIPUAC: each member forwards to the wrapped client and adds nothing, so
 * a subclass can override or extend chosen members while the rest keep the inner client's results.
 * Nothing is cached; every read goes to the inner client, so changes there show at once.
 */
namespace Ozeki.VoIP
{
    public class SIPUACWrapper : ISIPUAC
    {
        /// <summary>
        /// Set only by the constructor; subclasses reach the inner client through this protected
        /// property.
        /// </summary>
        protected ISIPUAC Client
        {
            get; private set;
        }

        public SIPUACWrapper(ISIPUAC client)
        {
            this.Client = client;
        }

        public ITransportManager Transport
        {
           get { return Client.Transport; }
        }

        public IRegisterManager Register
        {
            get { return Client.Register; }
        }

        public IOptionsManager Options
        {
            get { return Client.Options; }
        }

        public IInstantMessageManager InstantMessaging
        {
            get { return Client.InstantMessaging; }
        }

        public IKeepAliveManager KeepAliveManager
        {
            get { return Client.KeepAliveManager; }
        }

        public ISIPClientConfiguration Config
        {
            get { return Client.Config; }
        }

        public SIPUAInstanceInfo InstanceInfo
        {
            get { return Client.InstanceInfo; }
        }

        public ISubscribeManager Subscribe
        {
            get { return Client.Subscribe; }
        }

        public T GetManager<T>() where T:class
        {
            return Client.GetManager<T>();
        }

        public int GetNextCSeq()
        {
            return Client.GetNextCSeq();
        }

        public bool Recognize(Request req)
        {
            return Client.Recognize(req);
        }

        public SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            return Client.GetRequestURI(dialInfo);
        }

        public ISIPConfiguration BaseConfig
        {
            get { return Client.BaseConfig; }
        }

        public OutboundCallHeaderMapper OutboundCallHeaderMapper
        {
            get { return Client.OutboundCallHeaderMapper; }
        }
       
        public InboundCallHeaderMapper InboundCallHeaderMapper
        {
           get{ return Client.InboundCallHeaderMapper; }
        }

        public ISourceIdentifier SourceIdentifier
        {
            get { return Client.SourceIdentifier; }
            // The setter forwards as well, so assigning here replaces the inner client's
            // identifier.
            set { Client.SourceIdentifier = value; }
        }

        /// <summary>
        /// Closing the wrapper closes the wrapped client.
        /// </summary>
        public void Close()
        {
            Client.Close();
        }
    }
}
