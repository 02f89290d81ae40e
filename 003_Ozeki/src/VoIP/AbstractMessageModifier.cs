using Ozeki.Network;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Adds abilily to modify SDP and SIP messages.
    /// Contains a list of rules that are used for modifying values in SIP and SDP messages.
    /// </summary>
    public abstract class AbstractMessageModifier
    {
        private List<IHeaderModifier> _outgoingModifiers;
        private List<IHeaderModifier> _incomingModifiers;

        protected abstract string Separator { get; }

        /// <summary>
        /// AbstractMessageModifier object constructor. 
        /// </summary>
        protected AbstractMessageModifier()
        {
            _outgoingModifiers = new List<IHeaderModifier>();
            _incomingModifiers = new List<IHeaderModifier>();
        }

        /// <summary>
        /// Adds modifier to pattern to outgoing modifier list. This pattern will be used when modifying outgoing messages. 
        /// </summary>
        /// <param name="modifier">Pattern to add to modifier list.</param>
        public void AddOutgoingModifier(IHeaderModifier modifier)
        {
            _outgoingModifiers.Add(modifier);
        }
        /// <summary>
        /// Adds modifier to pattern to incoming modifier list. This pattern will be used when modifying incoming messages.
        /// </summary>
        /// <param name="modifier">Pattern to add to modifier list.</param>
        public void AddIncomingModifier(IHeaderModifier modifier)
        {
            _incomingModifiers.Add(modifier);
        }

        /// <summary>
        /// Modifies values in SIP and SDP message. This method is for internal use only.
        /// </summary>
        /// <param name="isIncoming">Indicating if currently modified message is incoming or outgoing.</param>
        /// <param name="messageInfo">Message information with message to modify and transport parameters for determining current call protocol.</param>
        /// <returns>Modified message.</returns>
        protected string ChangeHeaderValue(bool isIncoming, MessageModifierInfo messageInfo)
        {
            // The two lists are plain Lists, so adding modifiers while messages are being modified
            // needs outside synchronisation.
            List<IHeaderModifier> modifiers = isIncoming ? _incomingModifiers : _outgoingModifiers;
            
            
            if (modifiers.Count == 0)
                return messageInfo.Message;

            // Lines are split only on CRLF. A message using bare LF forms a single line, and only
            // its first header can match.
            string[] lines = messageInfo.Message.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            if (lines.Length == 0)
                return messageInfo.Message;

            bool modified = false;
            // Each modifier changes only the first matching line. A later modifier sees the line
            // as an earlier one already rewrote it.
            foreach (IHeaderModifier modifier in modifiers)
            {
                string headerLine = null;
                int lineIndex = -1;

                // Precompute the lower-cased strings tested against each line
                var nameSep   = modifier.Name      != null ? modifier.Name.ToLower()      + Separator : null;
                var compactSep = modifier.CompactName != null ? modifier.CompactName.ToLower() + Separator : null;

                for (int i = 0; i < lines.Length; ++i)
                {
                    var currentLine = lines[i].ToLower();
                    if ((nameSep    != null && currentLine.StartsWith(nameSep)) ||
                        (compactSep != null && currentLine.StartsWith(compactSep)))
                    {
                        headerLine = lines[i];
                        lineIndex  = i;
                        break;
                    }
                }

                if (headerLine != null)
                {
                    lines[lineIndex] = modifier.Modify(headerLine);
                    modified = true;
                }
            }

            // When nothing matched, the original string is returned, so its line endings are
            // untouched.
            return modified ? string.Join("\r\n", lines) : messageInfo.Message;
        }
    }
}
