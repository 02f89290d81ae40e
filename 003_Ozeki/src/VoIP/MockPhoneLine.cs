/*
 * Stands in for a phone line. Its flags can be set, but its get-only values stay at their defaults
 * because nothing here assigns them. Two public methods let callers raise RegistrationStateChanged
 * and LocalEndPointChanged by hand, while Dispose and SendInstantMessage do nothing.
 */
using Ozeki.Media;
using Ozeki.Common;
using System.Net;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class MockPhoneLine : IPhoneLine, ISIPClient, ISIPClientConfigurable
    {
        public bool DoNotDisturb { get; set; }
        public bool AutoAnswer { get; set; }
        public ISIPClientConfiguration Config { get; private set; }
        public RegInfo RegistrationInfo { get; private set; }
        /// <summary>
        /// Virtual, unlike the other members, so a subclass can supply a registration state.
        /// </summary>
        public virtual RegState RegState { get; private set; }
        public ISourceIdentifier SourceIdentifier { get; set; }
        public PropertyCollection CustomProperties { get; private set; }
 
        public event System.EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        public IInstantMessageManager InstantMessaging { get; private set; }

        public SIPAccount SIPAccount { get; private set; }

        public IEnumerable<IPhoneCall> PhoneCalls { get; private set; }

        public event System.EventHandler<Ozeki.Media.VoIPEventArgs<System.Net.IPEndPoint>> LocalEndPointChanged;
        public event System.EventHandler<InstantMessage> InstantMessageReceived;
        public event System.EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;

        public void SendInstantMessage(InstantMessage message)
        {

        }
        public ISIPSubscriptionManager Subscription { get; private set; }


        public void Dispose()
        {
        }

        /// <summary>
        /// The delegate is copied first, so a handler removed on another thread between the check
        /// and the call cannot cause a call on null.
        /// </summary>
        public void OnPhoneLineStateChanged(RegistrationStateChangedArgs args)
        {
            var temp = RegistrationStateChanged;
            if (temp != null)
                temp(this, args);
        }

        /// <summary>
        /// Wraps the endpoint in VoIPEventArgs, and a null endpoint is passed through unchanged.
        /// </summary>
        public void OnLocalEndPointChanged(IPEndPoint endpoint)
        {
            var temp = LocalEndPointChanged;
            if (temp != null)
                temp(this, new VoIPEventArgs<IPEndPoint>(endpoint));
        }
    }
}
