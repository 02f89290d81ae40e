using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// One piece cut out of the received bytes: a SIP message or a keep-alive.
    /// </summary>
    public class SIPFrame
    {
        /// <summary>
        /// The kinds of frames.
        /// </summary>
        public enum FrameType
        {
            /// <summary>A SIP message.</summary>
            SipMessage,
            /// <summary>A CRLFCRLF keep-alive ping (RFC 5626).</summary>
            KeepAlivePing,
            /// <summary>A CRLF keep-alive pong.</summary>
            KeepAlivePong
        }

        /// <summary>The kind of the frame.</summary>
        public FrameType Type { get; set; }

        /// <summary>The text of the frame.</summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// Cuts the received bytes of one transport into frames and reads their messages.
    /// </summary>
    public interface ISIPDepacketizer
    {
        /// <summary>
        /// The whole frames in the bytes (with what earlier calls left over); an unfinished
        /// message is kept for the next call.
        /// </summary>
        IEnumerable<SIPFrame> ParseFrames(byte[] bytes);

        /// <summary>
        /// Reads the messages of a frame's text.
        /// </summary>
        IEnumerable<SIPMessage> ParseSipMessages(string messages);

        /// <summary>
        /// Drops what is left over.
        /// </summary>
        void ResetBuffer();
    }

    /// <summary>
    /// Keeps one depacketizer per transport: a stream one for reliable protocols, a datagram one
    /// for UDP.
    /// </summary>
    public class SIPDepacketizerContainer
    {
        private readonly ISIPParser _parser;
        private readonly ConcurrentDictionary<TransportInfo, ISIPDepacketizer> _depacketizers = new ConcurrentDictionary<TransportInfo, ISIPDepacketizer>();

        /// <summary>
        /// Creates the container; its depacketizers read messages with the parser.
        /// </summary>
        public SIPDepacketizerContainer(ISIPParser parser)
        {
            _parser = parser;
        }

        /// <summary>
        /// Adds the depacketizer of a transport (kept if it has one already).
        /// </summary>
        public void AddDepacketizer(TransportInfo transportInfo)
        {
            _depacketizers.GetOrAdd(transportInfo, CreateDepacketizer);
        }

        /// <summary>
        /// The depacketizer of a transport; one is added when it has none yet (a shared UDP socket
        /// gets a new key for each peer).
        /// </summary>
        public ISIPDepacketizer GetDepacketizer(TransportInfo transportInfo)
        {
            return _depacketizers.GetOrAdd(transportInfo, CreateDepacketizer);
        }

        /// <summary>
        /// Removes the depacketizer of a transport.
        /// </summary>
        public void RemoveDepacketizer(TransportInfo transportInfo)
        {
            _depacketizers.TryRemove(transportInfo, out ISIPDepacketizer _);
        }

        private ISIPDepacketizer CreateDepacketizer(TransportInfo transportInfo)
        {
            if (TransportTypeEx.IsReliable(transportInfo.Protocol))
            {
                return new TCPDepacketizer(_parser);
            }
            return new UDPDepacketizer(_parser);
        }
    }

    /// <summary>
    /// Checks that a received message can be handled.
    /// </summary>
    public interface ISIPMessageValidator
    {
        /// <summary>
        /// True if the message has what it must have.
        /// </summary>
        bool IsValid(SIPMessage message);
    }

    /// <summary>
    /// The RFC 3261 check (sections 8.1.1 and 8.2): Via, From, To, CSeq and Call-ID are present,
    /// and a request's CSeq method is its method.
    /// </summary>
    public class SIPMessageValidator : ISIPMessageValidator
    {
        /// <summary>
        /// True if the mandatory headers are there and the CSeq method matches.
        /// </summary>
        public bool IsValid(SIPMessage message)
        {
            if (message == null || message.GetFirstVia() == null || message.From == null || message.To == null
                || message.CSeq == null || message.CallID == null || string.IsNullOrEmpty(message.CallID.Value))
            {
                return false;
            }
            Request request = message as Request;
            return request == null || request.RequestLine.Method.Equals(message.CSeq.Method);
        }
    }
}
