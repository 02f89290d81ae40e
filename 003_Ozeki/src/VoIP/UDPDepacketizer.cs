/*
 * Treats each datagram as one whole SIP message. ParseFrames decodes all its bytes as UTF-8 into a
 * single frame, nothing is buffered between calls so ResetBuffer does nothing, and parsing is left
 * to the injected parser.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP
{
    internal class UDPDepacketizer : ISIPDepacketizer
    {
        private ISIPParser _parser;

        public UDPDepacketizer(ISIPParser sipParser)
        {
            _parser = sipParser;
        }

        public IEnumerable<SIPFrame> ParseFrames(byte[] bytes)
        {
            var data = Encoding.UTF8.GetString(bytes);
            return new[] { new SIPFrame { Type = SIPFrame.FrameType.SipMessage, Data = data } };
        }

        public IEnumerable<SIPMessage> ParseSipMessages(string messages)
        {
            return _parser.ParseMany(messages);
        }

        public void ResetBuffer()
        {
        }
	}
}
