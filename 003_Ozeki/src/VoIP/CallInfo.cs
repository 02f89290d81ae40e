using Ozeki.Media;
using Ozeki.Network;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Contains information about call
    /// </summary>
    public class CallInfo
    {
        /// <summary>
        /// The extension that owns the call
        /// </summary>
        public IExtensionBase Owner { get; private set; }
        /// <summary>
        /// Identifier of the call
        /// </summary>
        public string CallID { get; private set; }
        /// <summary>
        /// True, if the call is incoming, false otherwise
        /// </summary>
        public bool IsIncoming { get; private set; }
        /// <summary>
        /// Media description of the call
        /// </summary>
        public MediaDescription MediaDescription { get; internal set; }
        /// <summary>
        /// Media information of the call
        /// </summary>
        public CallMediaInfo MediaInfo { get; internal set; }
        /// <summary>
        /// The Dialed number and the CallerID
        /// </summary>
        public DialInfo DialInfo { get; private set; }
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="call">Call to get info from</param>
        public CallInfo(ISessionCall call)
        {
            Owner = call.Owner;
            CallID = call.CallID;
            IsIncoming = call.IsIncoming;
            MediaDescription = call.MediaDescription;
            DialInfo = call.DialInfo;

            // A null result from the conversion is replaced by an empty CallMediaInfo, so
            // MediaInfo is never null after construction.
            CallMediaInfo info = CallMediaInfo.FromMediaDescription(call.MediaDescription);
            MediaInfo = info != null ? info : new CallMediaInfo();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Creates ann object which holds the Caller's call informations
        /// </summary>
        /// <param name="call">The Caller's call</param>
        /// <returns>Returns an object which holds the Caller's call informations</returns>
        public static CallInfo CreateAsCaller(ISessionCall call)
        {
            // The object initializer replaces the DialInfo copied in the constructor, using the
            // SIP dialed address with the call's caller ID.
            return new CallInfo(call)
            {
                DialInfo = new DialInfo(call.DialInfo.SIPDialed, call.DialInfo.CallerID)
            };
        }
        /// <summary>
        /// Creates ann object which holds the Caller's call informations
        /// </summary>
        /// <param name="call">The Caller's call</param>
        /// <returns>Returns an object which holds the Caller's call informations</returns>
        public static CallInfo CreateAsCaller(ISessionCall call, SIPAddress dialed)
        {
            // The given dialed address is used with the call's caller ID.
            return new CallInfo(call)
            {
                DialInfo = new DialInfo(dialed, call.DialInfo.CallerID)
            };
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Converts the value of this instance to its equivalent string value.
        /// </summary>
        /// <returns>A string that represents the value of this instance</returns>
        public override string ToString()
        {
            // Only the call ID is shown, so two infos for the same call print alike.
            return string.Format("{0}", CallID);
        }
        #endregion
    }

    /// <summary>
    /// Describes media channel properties
    /// </summary>
    [Obsolete("Refactor: majd ezt is egysegesre kellene tenni a LocalCall-nal")]
    public class CallMediaChannelInfo
    {
        /// <summary>
        /// Media type
        /// </summary>
        public MediaType MediaType { get; private set; }
        /// <summary>
        /// Encoder
        /// </summary>
        public CodecDescription Encoder { get; set; }
        /// <summary>
        /// Decoder
        /// </summary>
        public CodecDescription Decoder { get; set; }
        /// <summary>
        /// Media is relayed
        /// </summary>
        public bool RelayedMedia { get; set; }
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mediaType">Type of media</param>
        public CallMediaChannelInfo(MediaType mediaType)
        {
            MediaType = mediaType;
            // Channels start as not relayed until a caller sets it.
            RelayedMedia = false;
        }

        #endregion
    }
}
