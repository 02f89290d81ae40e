using System;
using Ozeki.Media;
using Ozeki.Common;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Base class for phone lines. It holds the shared line properties and raises the registration,
    /// endpoint, property and dispose events. Subclasses supply the calls, the registration and the
    /// disposal.
    /// </summary>
    public abstract class AbstractPhoneLine : IPhoneLine, IIncomingCallManager, ISIPClient, ISIPClientConfigurable, IExtensionBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when the state of a registration has been changed.
        /// </summary>
        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        /// <summary>
        /// Occurs an extension once a registration has been succeeded.
        /// </summary>
        internal event EventHandler RegistrationSucceeded;

        /// <summary>
        /// Occurs when the local ip endpoint of the phone line has been changed.
        /// </summary>
        public event EventHandler<VoIPEventArgs<IPEndPoint>> LocalEndPointChanged;

        /// <summary>
        /// Occurs an extension has been disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Occurs when a call comes in to the line.
        /// </summary>
        public event EventHandler<IncomingCallEventArgs> IncomingCall;

        /// <summary>
        /// Raises IncomingCall.
        /// </summary>
        protected virtual void OnIncomingCall(IncomingCallEventArgs args)
        {
            IncomingCall?.Invoke(this, args);
        }

        /// <summary>
        /// Creates a call to the target ("user" at the account's domain, "user@host[:port]" or a
        /// SIP URI); Start sends its INVITE.
        /// </summary>
        public abstract IPhoneCall Dial(string target);

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPhoneLine" /> is in a do-not-disturb mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if in <b>Do Not Disturb</b> mode; <c>false</c> if not.
        /// </value>
        public virtual bool DoNotDisturb { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPhoneLine" /> is in an autoanswer mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if in autoanswer mode; <c>false</c> if not.
        /// </value>
        public virtual bool AutoAnswer { get; set; }
        /// <summary>
        /// Gets an instance implementing IInstantMessage interface, which is expanded with
        /// Accept events of incoming message and response code sent by other side of an instant message which can be used to
        /// detect delivery of message. It can be used for SIP only implementations and it is OK to return null.
        /// </summary>
        /// <value>An implementation of <see cref="IInstantMessageManager"/>.</value>
        public virtual IInstantMessageManager InstantMessaging { get; private set; }

        /// <summary>
        /// Gets the subscription manager.
        /// </summary>
        /// <value>
        /// The subscription manager.
        /// </value>
        public virtual ISIPSubscriptionManager Subscription { get; protected set; }

        /// <summary>
        /// Gets the SIP account.
        /// </summary>
        /// <value>
        /// The SIP account.
        /// </value>
        public virtual SIPAccount SIPAccount { get; protected set; }

        /// <summary>
        /// Gets the phone calls.
        /// </summary>
        /// <value>
        /// The phone calls.
        /// </value>
        public abstract IEnumerable<IPhoneCall> PhoneCalls { get; }

        /// <summary>
        /// Gets the configuration of an ISIPClient.
        /// </summary>
        /// <value>
        /// The configuration of an ISIPClient.
        /// </value>
        public virtual ISIPClientConfiguration Config { get; private set; }

        /// <summary>
        /// Gets the registration information of the SIP client.
        /// </summary>
        /// <value>
        /// The registration information of the SIP client.
        /// </value>
        public virtual RegInfo RegistrationInfo { get; protected set; }

        /// <summary>
        /// Gets the registration state of the SIP client.
        /// </summary>
        /// <value>
        /// The registration state of the SIP client.
        /// </value>
        public virtual RegState RegState { get; private set; }

        /// <summary>
        /// Gets or sets an object which can be used to look for incoming SIP
        /// packets for the specific SIP client.
        /// </summary>
        /// <value>
        /// An object of <c>ISourceIdentifier</c>.
        /// </value>
        public virtual ISourceIdentifier SourceIdentifier { get; set; }

        /// <summary>
        /// Gets custom properties collection.
        /// </summary>
        /// <value>
        /// Custom properties collection.
        /// </value>
        public virtual PropertyCollection CustomProperties { get; protected set; }

        /// <summary>
        /// Occurs when registration state has changed.
        /// </summary>
        /// <param name="args">Registration state.</param>
        protected virtual void OnRegistrationStateChanged(RegistrationStateChangedArgs args)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null dereference.
            var temp = RegistrationStateChanged;
            if (temp != null)
                temp(this, args);
        }

        /// <summary>
        /// Occurs when registration is succeeded.
        /// </summary>
        protected virtual void OnRegistrationSucceeded()
        {
            // Internal only. PhoneLine raises this before RegistrationStateChanged when the new
            // state is RegistrationSucceeded.
            var temp = RegistrationSucceeded;
            if (temp != null)
                temp(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Called when line's local end point changed.
        /// </summary>
        /// <param name="endPoint">The end point.</param>
        protected virtual void OnLocalEndPointChanged(IPEndPoint endPoint)
        {
            // The endpoint is passed on as given. Subscribers must expect whatever the transport
            // reports, including null.
            var temp = LocalEndPointChanged;
            if (temp != null)
                temp(this, new VoIPEventArgs<IPEndPoint>(endPoint));
        }

        /// <summary>
        /// This is not virtual. A subclass raises it from its own close path, as PhoneLine does
        /// once the SIP client closes.
        /// </summary>
        protected void OnDisposed()
        {
            var temp = Disposed;
            if (temp != null)
                temp(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public virtual string ID { get; private set; }
        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        public virtual SIPClientID ClientID { get; protected set; }


        /// <summary>
        /// Gets Ozeki.Network.TransportInfo instance that contains source and destination
        /// addresses and port numbers used for communication.
        /// </summary>
        /// <value>
        /// Ozeki.Network.TransportInfo instance that contains source and destination
        /// addresses and port numbers used for communication.
        /// </value>
        public virtual Ozeki.Network.TransportInfo TransportInfo { get; protected set; }

        /// <summary>
        /// Gets a value which indicates whether if the line is a direct ip line or not.
        /// </summary>
        /// <value>
        /// Direct IP line.
        /// </value>
        public virtual bool IsDirectIPLine { get; set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        public virtual ILog Logger { get; protected set; }

        /// <summary>
        /// Occurs when a new registration has been created.
        /// This event can be used to notify a message loader that
        /// a new line has been created on the user agent.
        /// </summary>
        public event EventHandler NewRegister;

        /// <summary>
        /// Through the factory, this event is what puts a line into PhoneLineContainer. A line that
        /// never raises it is never tracked there.
        /// </summary>
        protected virtual void OnNewRegister()
        {
            var temp = NewRegister;
            if (temp != null)
                temp(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Gets the extension base id.
        /// </summary>
        /// <value>
        /// The extension id.
        /// </value>
        public virtual string ExtensionID { get; protected set; }
        /// <summary>
        /// Gets the type of the extension.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public virtual string Type { get; protected set; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property value changes.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The property name is passed through as given. PhoneLine raises it with "RegState"
            // when the registration info's "State" changes.
            var temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract void Dispose();

        /// <summary>
        /// Gets the user agent instance.
        /// </summary>
        /// <value>
        /// The user agent instance.
        /// </value>
        public abstract IUserAgentInstance UAInstance { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is available; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsAvailable { get; protected set; }
        /// <summary>
        /// Adds the phone call.
        /// </summary>
        /// <param name="phoneCall">The phone call.</param>
        public abstract void AddPhoneCall(AbstractLocalCall phoneCall);
        /// <summary>
        /// Removes the phone call.
        /// </summary>
        /// <param name="phoneCall">The phone call.</param>
        public abstract void RemovePhoneCall(AbstractLocalCall phoneCall);
        /// <summary>
        /// Registers this instance.
        /// </summary>
        public abstract void Register();
        /// <summary>
        /// Unregisters this instance.
        /// </summary>
        public abstract bool Unregister();
        /// <summary>
        /// Called when [message received].
        /// </summary>
        /// <param name="message">The message.</param>
        public abstract void OnMessageReceived(Message message);
    }
}
