using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Holds information about preferred response MIME types. If the Accept header field is not present in a request, 
    /// the server can assume that the typical response type will be a SIP response message 
    /// or an SDP document if the response is to a request that initiates a session.  
    /// 
    /// A Ozeki.VoIP.Accept object contains a strongly typed AcceptRange collection that holds 
    /// information about preferred response MIME types.
    /// </summary>
    public sealed class Accept : Header, ISIPCloneable<Accept>
    {
        /// <summary>
        /// Strongly typed collection of AcceptRange objects.
        /// </summary>
        public IEnumerable<AcceptRange> AcceptRange { get; private set; }
        /// <summary>
        /// A special constructor for setting collection of AcceptRange objects
        /// </summary>
        /// <param name="acceptRange">A Ozeki.VoIP.AcceptRange type collection that holds 
        /// information about preferred response MIME types.</param>
        public Accept(IEnumerable<AcceptRange> acceptRange)
        {
            this.AcceptRange = acceptRange;
        }
        /// <summary>
        /// A constructor that initializes Ozeki.VoIP.AcceptRange type collection.
        /// </summary>
        public Accept()
        {
            this.AcceptRange = new List<AcceptRange>();
        }

        /// <summary>
        /// HeaderType property implementation
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.Accept; }
        }

        /// <summary>
        /// See base.
        /// </summary>
        public override string SIPStringPart()
        {
            // A null collection still prints the bare "Accept: " prefix.
            if (this.AcceptRange == null)
            {
                return "Accept: ";
            }
            return "Accept: " + Util.InnerSepPrintList(AcceptRange.Cast<ISIPMessagePart>(), ", ");
        }

        /// <summary>
        /// See base. 
        /// </summary>
        public Accept SIPClone()
        {
            return new Accept(
                SIPClonableUtils.SIPCloneEnum<AcceptRange>(this.AcceptRange));
        }

        /// <summary>
        /// See base.
        /// </summary>
        public override Header Clone()
        {
            return this.SIPClone();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise; false.</returns>
        public override bool Equals(object obj)
        {
            Accept other = obj as Accept;
            if (other == null)
            {
                return false;
            }

            // Equality is structural over the ranges. GetHashCode is not overridden here.
            if (!EnumUtils.StructuralEquality<AcceptRange>(this.AcceptRange, other.AcceptRange))
            {
                return false;
            }

            return true;
        }
    }
}
