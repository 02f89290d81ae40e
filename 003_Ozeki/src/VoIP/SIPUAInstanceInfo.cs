using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP;

    /// <summary>
    /// Per-instance identity, transport, activity flag and registration state shared by client and
    /// server user agents.
    /// </summary>
    public class SIPUAInstanceInfo : SIPUserAgentDetails
    {
        /// <summary>
        /// Unique objects, can be used inside a progarm
        /// </summary>
        public string UniqueID
        {
            get;set;
        }

        /// <summary>
        /// From (UAC), To/contact (UAS) SIP header
        /// </summary>
        public SIPAddress Identity
        {
            get; private set;
        }

        #region NetworkInfo
        /// <summary>
        /// Network informations
        /// </summary>
        public TransportInfo Transport
        {
            get; protected set;
        }
        #endregion

        /// <summary>
        /// Client unique ID, that can be used for identification of requests
        /// </summary>
        public SIPClientID ClientID
        {
            get; protected set;
        }
        
        /// <summary>
        /// Switch to deactivate instance without removing it
        /// </summary>
        public bool IsActive
        {
            // Defaults to false; until UpdateActiveState(true) is called, SIPUAC.Recognize rejects
            // every request.
            get;
            protected set;
        }

        #region RegInfo
        /// <summary>
        /// Registration information. It contains user settings and sometimes server instructions.
        /// </summary>
        public RegInfo RegInfo
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Each instance gets a freshly generated UniqueID and its own RegInfo.
        /// </summary>
        public SIPUAInstanceInfo(SIPAddress identity, TransportInfo transport)
        {
            this.UniqueID = UniqueIdGenerator.GenerateId();
            this.Identity = identity;
            this.Transport = transport;
            this.RegInfo = new RegInfo();
        }

        public void UpdateActiveState(bool isActive)
        {
            this.IsActive = isActive;
        }
  
        public virtual void SetContact(SIPAddress contact)
        {
            this.Contact = contact;
        }
    }
