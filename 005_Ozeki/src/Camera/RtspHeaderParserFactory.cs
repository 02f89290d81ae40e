/*
 * Maps header names to parser types and creates a new parser instance for each lookup. Names are
 * stored upper-cased, and the incoming name is upper-cased before lookup, so matching ignores
 * case: "cseq" and "CSeq" both give a CSeqParser. An unknown name gives null, and RtspParser then
 * skips that header.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Camera
{
    internal class RtspHeaderParserFactory
    {
        private Dictionary<string, Type> _parsers;

        internal RtspHeaderParserFactory()
        {
            _parsers = new Dictionary<string, Type>();
            InitializeParsers();
        }

        /// <summary>
        /// Returns a new parser on every call, so cursor state from one header never carries into
        /// the next. The header must not be null, since ToUpper is called on it.
        /// </summary>
        public RtspHeaderParser Create(string header, string data)
        {
            Type type;
            if (_parsers.TryGetValue(header.ToUpper(), out type))
            {
                return Activator.CreateInstance(type) as RtspHeaderParser;
            }

            return null;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each name can be registered only once.
        /// </summary>
        private void InitializeParsers()
        {
            _parsers.Add("CSeq".ToUpper(), typeof(CSeqParser));
            _parsers.Add("User-Agent".ToUpper(), typeof(UserAgentParser));
            _parsers.Add("Content-Encoding".ToUpper(), typeof(ContentEncodingParser));
            _parsers.Add("Accept".ToUpper(), typeof(AcceptParser));
            _parsers.Add("Transport".ToUpper(), typeof(TransportParser));
            _parsers.Add("Session".ToUpper(), typeof(SessionParser));
            _parsers.Add("Range".ToUpper(), typeof(RangeParser));
            _parsers.Add("Date".ToUpper(), typeof(DateParser));
            _parsers.Add("Public".ToUpper(), typeof(PublicParser));
            _parsers.Add("Content-Base".ToUpper(), typeof(ContentBaseParser));
            _parsers.Add("Content-Length".ToUpper(), typeof(ContentLengthParser));
            _parsers.Add("Content-Type".ToUpper(), typeof(ContentTypeParser));
            _parsers.Add("RTP-Info".ToUpper(), typeof(RtpInfoParser));
            _parsers.Add("Server".ToUpper(), typeof(ServerParser));
            _parsers.Add("WWW-Authenticate".ToUpper(), typeof(WWWAuthParser));
        }
    }
}
