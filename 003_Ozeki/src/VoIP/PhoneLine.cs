/*
 * Adapts a SIP user agent client to the abstract phone line. Most state properties read straight
 * from the client's instance info. The client's transport, registration, instant messaging, close
 * and incoming call events are turned into this line's own events. The constructor adds the client
 * to the user agent container and attaches the handlers, so the line is live once it is built.
 * Calls are tracked in a concurrent dictionary through AddPhoneCall and RemovePhoneCall. Dispose
 * only closes the client, and Disposed is raised from the client's Closed handler.
 */
using Ozeki.Media;
using Ozeki.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Ozeki.VoIP
{
    public sealed class PhoneLine : AbstractPhoneLine
    {
        private SIPUAC _sipClient;
        private int counter;
        /// <summary>
        /// The keys form the set of calls; each value is the counter at the time its call was
        /// added.
        /// </summary>
        private ConcurrentDictionary<AbstractLocalCall, int> phoneCallList;
        private UAInstanceContainer _uaContainer;

        public override IEnumerable<IPhoneCall> PhoneCalls
        {
            get
            {
                return phoneCallList.Keys.Cast<IPhoneCall>();
            }
        }

        /// <summary>
        /// Read from the client on each access, so the value follows the client and nothing is
        /// stored here.
        /// </summary>
        public override string ID
        {
            get
            {
                return _sipClient.InstanceInfo.UniqueID;
            }
        }

        public override ISIPClientConfiguration Config
        {
            get
            {
                return _sipClient.Config;
            }
        }

        public override SIPClientID ClientID
        {
            get
            {
                return _sipClient.InstanceInfo.ClientID;
            }
            // Setters like this one throw the value away; the getter always reads from the client.
            protected set
            {
                //compability issue
            }
        }

        public override RegState RegState
        {
            get
            {
                return _sipClient.InstanceInfo.RegInfo.State;
            }
        }

        public override Ozeki.Network.TransportInfo TransportInfo
        {
            get
            {
                return _sipClient.InstanceInfo.Transport;
            }
            protected set
            {
                //compability issue
            }
        }

        public override bool IsAvailable
        {
            get
            {
                return _sipClient.InstanceInfo.IsActive;
            }
            protected set
            {
                //compability issue
            }
        }

        public override RegInfo RegistrationInfo
        {
            get
            {
                return _sipClient.InstanceInfo.RegInfo;
            }
            protected set
            {
                //compability issue
            }
        }


        public override IInstantMessageManager InstantMessaging
        {
            get
            {
                return _sipClient.InstantMessaging;
            }
        }

        /// <summary>
        /// Gets or sets an object which can be used to look for incoming SIP
        /// packets for the specific SIP client.
        /// </summary>
        /// <value>
        /// An object of <c>ISourceIdentifier</c>.
        /// </value>
        public override ISourceIdentifier SourceIdentifier
        {
            get
            {
                return _sipClient.SourceIdentifier;
            }
            set
            {
                _sipClient.SourceIdentifier = value;
            }
        }


        public PhoneLine(SIPUAC sipLine, UAInstanceContainer uaContainer)
        {
            _sipClient = sipLine;
            ExtensionID = sipLine.InstanceInfo.Identity.UserName;
            Type = "SIP";
            SIPAccount = sipLine.Config.SIPAccount;
            DoNotDisturb = false;
            AutoAnswer = false;
            counter = 0;
            _uaContainer = uaContainer;
            // The client joins the container before any handler is attached. Calls.Line points the
            // client's call handling at this line.
            _uaContainer.AddClient(_sipClient);
            phoneCallList = new ConcurrentDictionary<AbstractLocalCall, int>();
            CustomProperties = new PropertyCollection();

            Subscription = new SIPSubscriptionManager(sipLine.Subscribe, this);

            _sipClient.Transport.TransportChanged += SipClient_TransportChanged;
            _sipClient.Register.RegStateChanged += SipClient_RegStateChanged;
            _sipClient.Register.NewRegister += SipClient_NewRegister;
            _sipClient.InstantMessaging.ResponseReceived += InstantMessaging_ResponseReceived;
            _sipClient.InstanceInfo.RegInfo.PropertyChanged += RegInfo_PropertyChanged;
            _sipClient.Closed += SipLine_Closed;
            _sipClient.Calls.Line = this;
            _sipClient.Calls.IncomingCall += (s, e) => OnIncomingCall(e);
            Logger = _sipClient.Logger;
        }

        private void InstantMessaging_ResponseReceived(object sender, SIPInstantMessageResult e)
        {
            // An instant message response goes to every call in the list.
            foreach (AbstractLocalCall call in phoneCallList.Keys)
            {
                call.OnInstantMessageResponseReceived(e);
            }
        }

        private void RegInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the client's State property is passed on, renamed to RegState to
            // match this line's property.
            if (e.PropertyName == "State")
            {
                this.OnPropertyChanged("RegState");
            }
        }

        private void SipClient_NewRegister(object sender, System.EventArgs e)
        {
            OnNewRegister();
        }

        private void SipClient_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            OnRegistrationStateChanged(e);
        }

        protected override void OnRegistrationStateChanged(RegistrationStateChangedArgs args)
        {
            // RegistrationSucceeded is raised before the public RegistrationStateChanged, so its
            // listeners run first on a success.
            if (args.State == RegState.RegistrationSucceeded)
                OnRegistrationSucceeded();

            base.OnRegistrationStateChanged(args);
        }

        private void SipClient_TransportChanged(object sender, Ozeki.Network.TransportInfo e)
        {
            OnLocalEndPointChanged(e.LocalEndPoint);
        }

        private void SipLine_Closed(object sender, EventArgs e)
        {
            // Detaches the transport, registration state and close handlers, then raises Disposed.
            _sipClient.Transport.TransportChanged -= SipClient_TransportChanged;
            _sipClient.Register.RegStateChanged -= SipClient_RegStateChanged;
            _sipClient.Closed -= SipLine_Closed;

            OnDisposed();
        }

        public override void Dispose()
        {
            // Disposed is raised from SipLine_Closed, not from here.
            _sipClient.Close();
        }

        public override IUserAgentInstance UAInstance
        {
            get
            {
                return _sipClient;
            }
        }

        public override void AddPhoneCall(AbstractLocalCall call)
        {
            // TryAdd skips a call that is already listed, but the counter still goes up.
            phoneCallList.TryAdd(call, counter++);
        }

        public override void RemovePhoneCall(AbstractLocalCall call)
        {
            int i;
            // Removing a call that is not listed does nothing.
            phoneCallList.TryRemove(call, out i);
        }

        public override IPhoneCall Dial(string target)
        {
            return _sipClient.Calls.CreateCall(this, target);
        }

        public override void Register()
        {
            _sipClient.Register.SendRegisterRequest();
        }

        public override bool Unregister()
        {
            return _sipClient.Register.SendUnregisterRequest();
        }

        public override void OnMessageReceived(Message message)
        {
            // The message fields are copied into a new InstantMessage, which is sent through this
            // line's instant messaging manager.
            InstantMessage mess = new InstantMessage(message.ID, message.Sender, message.Recipient, message.Content, message.ContentType);
            this.InstantMessaging.SendMessage(mess);
        }
    }
}
