/*
 * Implements the SIP manipulator without state, returning null from all three methods for any
 * input, so it supplies neither a rewritten message nor extra headers.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class NullSIPMessageManipulator : ISIPMessageManipulator
    {
        public string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo)
        {
            return null;
        }
        public string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo)
        {
            return null;
        }
		public IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo)
		{
            return null;
		}
	}
}
