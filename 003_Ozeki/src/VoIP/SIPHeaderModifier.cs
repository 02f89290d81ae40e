using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Adds abilily to modify SIP messages. 
	/// </summary>
	public class SIPHeaderModifier : AbstractMessageModifier, ISIPMessageManipulator
    {
        /// <summary>
        /// SIP headers are matched as "name:" with no space before the colon.
        /// </summary>
        protected override string Separator
        {
            get { return ":"; }
        }
        /// <summary>
        /// Modifies incoming SIP messages by values from IHeader value modifier rules in AbstractAttributeModifier.
        /// </summary>
        /// <param name="incomingMessageInfo"></param>
		/// <returns>Message with modified values or unchanged message if there were no matching rules.</returns>
		public virtual string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
        {
            return ChangeHeaderValue(true, incomingMessageInfo);
        }
        /// <summary>
        /// Modifies outgoing SIP messages by values from IHeader value modifier rules in AbstractAttributeModifier.
        /// </summary>
        /// <param name="outgoingMessageInfo"></param>
        /// <returns>Message with modified values or unchanged message if there were no matching rules.</returns>
        public virtual string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
        {
            return ChangeHeaderValue(false, outgoingMessageInfo);
        }

		/// <summary>
		/// The default returns null, not an empty list, so callers must be ready for null.
		/// </summary>
		public virtual IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo)
		{
            return null;
		}
    }
}
