using System;
using System.Linq;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Adds abilily to modify SDP message attributes.
	/// </summary>
	public class SDPAttributeModifier : AbstractMessageModifier, ISDPMessageManipulator
	{
		/// <summary>
		/// String separating a header attribute and value.
		/// </summary>
		protected override string Separator
		{
			// SDP lines are "type=value", so the rule name must be the attribute letter, for
			// example "a" or "c".
			get { return "="; }
		}

		/// <summary>
		/// Modifies incoming SDP messages by values from IHeader value modifier rules in AbstractAttributeModifier.
		/// </summary>
		/// <param name="incomingMessageInfo"></param>
		/// <returns>Message with modified values or unchanged message if there were no matching rules.</returns>
		public virtual string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
		{
			return ChangeHeaderValue(true, incomingMessageInfo);
		}

		/// <summary>
		/// Modifies outgoing SDP messages by values from IHeader value modifier rules in AbstractAttributeModifier.
		/// </summary>
		/// <param name="outgoingMessageInfo"></param>
		/// <returns>Message with modified values or unchanged message if there were no matching rules.</returns>
		public virtual string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
		{
			return ChangeHeaderValue(false, outgoingMessageInfo);
		}
	}
}
