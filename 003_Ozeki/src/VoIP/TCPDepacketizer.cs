/*
 * Splits a TCP byte stream into SIP frames. ParseFrames takes each received chunk under a lock,
 * joins it to bytes left over from the previous call and walks it from the start. A leading
 * CRLFCRLF becomes a ping frame and a lone CRLF a pong frame; anything else must be a full header
 * block plus as many body bytes as its Content-Length gives. The first incomplete message stops
 * the walk, and its bytes are kept in _buffer until the next call or until ResetBuffer drops them.
 * An older string path cuts text on "\n\r\n" and keeps its leftovers in _msgBuffer instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace Ozeki.VoIP
{
    internal class TCPDepacketizer : ISIPDepacketizer
    {
        private ISIPParser _parser;
        /// <summary>
        /// Guards both leftover stores, _msgBuffer and the byte _buffer below. ParseFrames,
        /// ResetBuffer and the string path all lock it, so one caller's chunk is merged, walked and
        /// stored before another's is taken.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Limits the merged leftover plus new chunk in PrepareBuffer. A chunk that arrives while
        /// no leftover is held is not checked against it.
        /// </summary>
        private const int SipMaxPacketSize = 65535;

        /// <summary>
        /// Unfinished text of the string path; ReceivePacket1 only ever reads its first entry.
        /// </summary>
        private List<string> _msgBuffer = new List<string>();

        // Jelenleg hasznljuk
        private byte[] _buffer = Array.Empty<byte>();

        public TCPDepacketizer(ISIPParser sipParser)
        {
            _parser = sipParser;
        }

        /// <summary>
        /// Works only on the given text and does not touch either leftover store.
        /// </summary>
        public IEnumerable<SIPMessage> ParseSipMessages(string messages)
        {
            return _parser.ParseMany(messages);
        }

        /// <summary>
        /// Dropping the partial bytes keeps stale data from an earlier stream from being prepended
        /// to the next chunk.
        /// </summary>
        public void ResetBuffer()
        {
            lock (_sync)
            {
                _buffer = Array.Empty<byte>();
            }
        }
        /// <summary>
        /// Text entry point: ReceivePacket1 cuts the text into complete messages, each one is
        /// parsed separately, and results the parser returns as null are left out. An incomplete
        /// tail waits in _msgBuffer for the next call.
        /// </summary>
        [Obsolete("Use ParseFrames instead.")]
        public IEnumerable<SIPMessage> ReceivePacket_Obsolete(string input)
        {
            List<SIPMessage> ret = new List<SIPMessage>();
            List<string> sipMsgTokens = ReceivePacket1(input);

            if (sipMsgTokens == null)
            {
                return ret;
            }

            foreach (string token in sipMsgTokens)
            {
                SIPMessage msg = _parser.Parse(token);
                if (msg != null)
                {
                    ret.Add(msg);
                }
            }

            return ret;
        }

        private List<string> ReceivePacket1(string input)
        {
            // A chunk counts as a new start when its first three characters are uppercase, as in
            // "INVITE" or "SIP/2.0", or when nothing is buffered. Otherwise it is appended to the
            // oldest buffered tail.
            lock (_sync)
            {
                // Start of SIP Message
                DepacketizerResult res;

                // message beggining: message buffer is empty
                if ((char.IsUpper(input[0]) && char.IsUpper(input[1]) && char.IsUpper(input[2])) || _msgBuffer.Count == 0)
                {
                    // Create a new token
                    res = ReceivePacket2(input);
                }
                else
                {
                    // SIP message part (token) is in the buffer
                    string txt = _msgBuffer[0] + input;
                    // The joined text is cut again from its start, so a stored tail plus the chunk
                    // that completes it yields one whole message.
                    res = ReceivePacket2(txt);
                    // remove old token from the buffer:
                    _msgBuffer.RemoveAt(0);
                }

                // Only an unfinished tail is kept; text that splits evenly into messages leaves
                // nothing behind.
                if (!string.IsNullOrEmpty(res.Remaining))
                {
                    // save it into the buffer
                    _msgBuffer.Add(res.Remaining);
                }

                return res.Messages;
            }
        }

        /// <summary>
        /// Cuts messages off the front of input until Parse reports an incomplete one. For example,
        /// "A\n\r\nB" gives the message "A\n\r\n" and the remaining "B".
        /// </summary>
        private DepacketizerResult ReceivePacket2(string input)
        {
            DepacketizerResult ret = new DepacketizerResult();

            int ptr = 0;
            while (ptr < input.Length)
            {
                string rem = input.Substring(ptr, input.Length - ptr);
                string token = Parse(rem);

                if (string.IsNullOrEmpty(token))
                {
                    ret.Remaining += rem;
                    break;
                }

                ret.Messages.Add(token);

                // Advancing by the token length works because Parse returns exactly the characters
                // it consumed, separator included.
                ptr += token.Length;
            }

            return ret;
        }

        /// <summary>
        /// Returns one complete message from the start of msg, or null when the header end or the
        /// declared body is not all there yet.
        /// </summary>
        private string Parse(string msg)
        {
            if (msg == string.Empty)
            {
                return null;
            }

            // "\n\r\n" is the tail of the blank line after the headers, so its first occurrence
            // marks the end of the header block.
            int sep = msg.IndexOf("\n\r\n");

            if (sep < 0)
            {
                return null;
            }

            if (sep > 0 || sep == 0)
            {
                string token = msg.Split(new string[] { "\n\r\n" }, StringSplitOptions.None)[0];

                string ltoken = token.ToLower();

                // The separator is added back so the token length equals the characters consumed.
                token = token + "\n\r\n";

                if (!ltoken.Contains("content-length"))
                {
                    return token;
                }

                int len = GetContentLength(ltoken);

                // A header with a length of 0, or one without digits, means the message has no
                // body.
                if (len == 0)
                    return token;

                string cont = "";

                // When the body is shorter than declared, null sends the whole text into Remaining
                // until more arrives.
                if (len < 0 || msg.Length - token.Length < len)
                {
                    return null;
                }

                cont = msg.Substring(token.Length, len);

                return token + cont;
            }

            return null;
        }

        private int GetContentLength(string token)
        {
            int len;

            int index = token.IndexOf("content-length");

            // Takes the text from the first "content-length" up to the next "\r" and reads its
            // first run of digits, so "content-length : 559\r\n" gives 559. If no digits are
            // found, TryParse fails and the result is 0.
            int.TryParse(Regex.Match(token.Substring(index, token.Length - index).Split(Convert.ToChar("\r"), StringSplitOptions.None)[0], @"\d+").Value, out len);

            return len;
        }
        /// <summary>
        /// Parses a byte array containing one or more SIP frames and extracts them.
        /// </summary>
        /// <param name="bytes">The raw input bytes received from the socket (can be partial or multiple frames).</param>
        /// <returns>
        /// An <see cref="IEnumerable{SIPFrame}"/> containing all valid SIP frames found in the input,
        /// including SIP messages and keep-alive markers (<c>CRLFCRLF</c>, <c>CRLF</c>).
        /// </returns>
        /// <remarks>
        /// This method is thread-safe and uses a shared internal buffer to accumulate
        /// partial SIP messages across multiple calls. Incoming bytes are appended to
        /// an internal buffer if a previous message was incomplete.
        /// </remarks>
        public IEnumerable<SIPFrame> ParseFrames(byte[] bytes)
        {
            lock (_sync)
            {
                // The merge, the walk and the leftover update happen in one locked step per chunk.
                return Process(bytes, bytes.Length);
            }
        }

        private List<SIPFrame> Process(byte[] buffer, int bufferLength)
        {
            // buf is either the caller's array or a new merge of the leftover and the chunk, and
            // bufLen is the number of valid bytes in it.
            var buf = PrepareBuffer(buffer, bufferLength, out var bufLen);
            var frames = new List<SIPFrame>();
            int pos = 0;

            while (pos < bufLen)
            {
                // The ping check runs before the pong check because CRLFCRLF begins with CRLF; in
                // the other order a ping would be reported as two pongs.
                if (StartsWithCrlfCrlf(buf, pos))
                {
                    frames.Add(new SIPFrame { Type = SIPFrame.FrameType.KeepAlivePing, Data = "\r\n\r\n" });
                    pos += 4;
                    continue;
                }

                if (StartsWithCrlf(buf, pos))
                {
                    frames.Add(new SIPFrame { Type = SIPFrame.FrameType.KeepAlivePong, Data = "\r\n" });
                    pos += 2;
                    continue;
                }

                // On failure pos still points at the start of the unfinished message, including
                // any bytes that were skipped, so StoreLeftover keeps all of them for the next
                // call.
                if (!TryParseSipMessage(buf, pos, bufLen, out var msg, out int consumed))
                    break;

                frames.Add(new SIPFrame { Type = SIPFrame.FrameType.SipMessage, Data = Encoding.UTF8.GetString(msg) });
                pos += consumed;
            }

            // Leaves _buffer empty when every byte was used, or holding the unused tail otherwise.
            StoreLeftover(buf, pos, bufLen);
            return frames;
        }

        private byte[] PrepareBuffer(byte[] incoming, int incomingLength, out int bufLen)
        {
            // With nothing left over, the caller's array is used directly without copying.
            if (_buffer.Length == 0)
            {
                bufLen = incomingLength;
                return incoming;
            }

            // The stored bytes are cleared before throwing, so this chunk is lost and the next
            // call starts from an empty buffer. For example, a 60000-byte leftover plus a
            // 6000-byte chunk gives 66000 > 65535 and throws.
            if (_buffer.Length + incomingLength > SipMaxPacketSize)
            {
                _buffer = Array.Empty<byte>();
                throw new InvalidOperationException("Merged buffer exceeds maximum allowed size.");
            }

            var merged = new byte[_buffer.Length + incomingLength];
            Buffer.BlockCopy(_buffer, 0, merged, 0, _buffer.Length);
            Buffer.BlockCopy(incoming, 0, merged, _buffer.Length, incomingLength);
            bufLen = merged.Length;
            return merged;
        }

        private void StoreLeftover(byte[] buf, int pos, int bufLen)
        {
            // The tail is copied into a new array so _buffer never shares the caller's array.
            if (pos < bufLen)
            {
                int remaining = bufLen - pos;
                _buffer = new byte[remaining];
                Buffer.BlockCopy(buf, pos, _buffer, 0, remaining);
            }
            else
            {
                _buffer = Array.Empty<byte>();
            }
        }

        /// <summary>
        /// On success sipMessageBytes runs from the message's first letter through the end of its
        /// body, and bytesConsumed also counts the bytes skipped before it. On failure both outputs
        /// stay null and 0.
        /// </summary>
        private static bool TryParseSipMessage(
            byte[] buf,
            int bufOffset,
            int bufLen,
            out byte[] sipMessageBytes,
            out int bytesConsumed)
        {
            sipMessageBytes = null;
            bytesConsumed = 0;

            if (bufOffset < 0 || bufOffset >= bufLen || bufLen > buf.Length)
            {
                return false;
            }

            // TCP keep-alive pongs can appear between SIP messages on the same
            // connection. Some peers may emit a non-CRLF separator byte as well.
            // Skip the minimum number of unexpected bytes before the next message.
            while (bufOffset < bufLen && buf[bufOffset] < (byte)'A')
            {
                bufOffset++;
                bytesConsumed++;
            }

            // Every byte below 'A' is skipped, including spaces, digits, CR and LF. Six spaces
            // before "REGISTER" add 6 to bytesConsumed without appearing in the message.
            int messageStart = bufOffset;
            int dblCrlf = IndexOfCrlfCrlf(buf, messageStart, bufLen);
            if (dblCrlf < 0)
            {
                return false;
            }

            int bodyStart = dblCrlf + 4;
            // Only header bytes up to bodyStart are scanned, so a "Content-Length" line inside a
            // body is never matched.
            int contentLen = GetContentLength(buf, messageStart, bodyStart);

            // A body that has not fully arrived returns false, and the message is retried after
            // the next chunk is merged.
            if (contentLen < 0 || contentLen > bufLen - bodyStart)
            {
                return false;
            }

            // Example: a message starting at offset 10 whose blank line begins at 506 has
            // bodyStart 510, so with contentLen 559 the total length is 510 - 10 + 559 = 1059.
            int totalLen = bodyStart - messageStart + contentLen;

            if (messageStart + totalLen > bufLen)
            {
                return false;
            }

            sipMessageBytes = new byte[totalLen];
            Buffer.BlockCopy(buf, messageStart, sipMessageBytes, 0, totalLen);

            bytesConsumed += totalLen;
            return true;
        }

        /// <summary>
        /// The bounds use the array length, which in Process always equals bufLen.
        /// </summary>
        private static bool StartsWithCrlfCrlf(byte[] buf, int offset)
            => buf.Length >= offset + 4 &&
               buf[offset] == 13 && buf[offset + 1] == 10 && buf[offset + 2] == 13 && buf[offset + 3] == 10;

        private static bool StartsWithCrlf(byte[] buf, int offset)
            => buf.Length >= offset + 2 &&
               buf[offset] == 13 && buf[offset + 1] == 10;

        private static int IndexOfCrlfCrlf(byte[] buf, int bufOffset, int bufLen)
        {
            // The last start index is bufLen - 4, so the four-byte compare stays inside the valid
            // bytes.
            for (int i = bufOffset; i <= bufLen - 4; i++)
                if (buf[i] == 13 && buf[i + 1] == 10 && buf[i + 2] == 13 && buf[i + 3] == 10)
                    return i;
            return -1;
        }

        /// <summary>
        /// Scans the header lines between bufOffset and bufLen. The first line holding either the
        /// full or the compact name decides the length, and 0 is returned when no line does.
        /// </summary>
        private static int GetContentLength(byte[] buf,int bufOffset, int bufLen)
        {
            int i = bufOffset;
            while (i < bufLen)
            {
                int lineStart = i;
                int lineEnd = IndexOfCrlf(buf, i, bufLen);
                if (lineEnd < 0) break;

                // advance before processing
                i = lineEnd + 2;

                // The empty line inside the closing CRLFCRLF has length 0 and is skipped.
                int lineLen = lineEnd - lineStart;
                if (lineLen <= 0) continue;

                int idx = IndexOfHeaderValue(buf, lineStart, lineEnd, "Content-Length");
                if (idx >= 0) return ParseInt(buf, idx, lineEnd);

                // The compact form only matches when "l" is followed by optional blanks and ':',
                // so a line such as "Location:" is not taken for it.
                idx = IndexOfHeaderValue(buf, lineStart, lineEnd, "l");
                if (idx >= 0) return ParseInt(buf, idx, lineEnd);
            }
            return 0;
        }

        private static int IndexOfCrlf(byte[] buf, int bufOffset, int bufLen)
        {
            // Stops at bufLen - 1 so the pair check stays in range; returns -1 when the line has
            // no CRLF yet.
            for (int i = bufOffset; i < bufLen - 1; i++)
                if (buf[i] == 13 && buf[i + 1] == 10)
                    return i;
            return -1;
        }

        /// <summary>
        /// Compares the name case-insensitively by casting each byte to char, then skips blanks
        /// around the colon and returns the index of the first value byte. "Content-Length : 559"
        /// yields the index of '5', and anything else yields -1.
        /// </summary>
        private static int IndexOfHeaderValue(byte[] buf, int bufOffset, int bufLen, string name)
        {
            string lowerName = name.ToLowerInvariant();
            // Guards against a line shorter than the name before the byte-by-byte compare.
            if (bufLen - bufOffset < name.Length) return -1;

            for (int k = 0; k < name.Length; k++)
                if (char.ToLowerInvariant((char)buf[bufOffset + k]) != lowerName[k])
                    return -1;

            int j = bufOffset + name.Length;
            while (j < bufLen && (buf[j] == ' ' || buf[j] == '\t')) j++;
            if (j >= bufLen || buf[j] != ':') return -1;
            j++;
            while (j < bufLen && (buf[j] == ' ' || buf[j] == '\t')) j++;
            return (j < bufLen) ? j : -1;
        }

        private static int ParseInt(byte[] buf, int bufOffset, int bufLen)
        {
            int val = 0;
            bool any = false;

            // skip leading spaces/tabs
            while (bufOffset < bufLen && (buf[bufOffset] == (byte)' ' || buf[bufOffset] == (byte)'\t')) bufOffset++;

            // read digits
            for (int k = bufOffset; k < bufLen; k++)
            {
                byte b = buf[k];
                if (b < 48 || b > 57) break;
                any = true;
                // Stops before val * 10 + digit could pass int.MaxValue and returns int.MaxValue
                // instead. That value never fits in TryParseSipMessage, so the bytes stay buffered
                // until the size limit in PrepareBuffer is hit.
                if (val > (int.MaxValue - (b - 48)) / 10)
                    return int.MaxValue;
                val = (val * 10) + (b - 48);
            }
            // A value with no digits reads as 0, the same as a message without a body.
            return any ? val : 0;
        }

        /// <summary>
        /// Feeds a stream holding a ping, spaces, a REGISTER, a second ping, spaces and an INVITE
        /// with a body through Process on a new instance, cut at 200 and 1300 characters. The first
        /// cuts fall inside messages, so later calls must complete them from the stored leftover.
        /// It then checks that two pings and two whole messages come out.
        /// </summary>
        private static void TestDepacketizerWithTwoMessagesAndKeepAlivePingAndBytesToSkip()
        {
            string input = "\r\n\r\n      REGISTER sip:192.168.1.165 SIP/2.0\r\nVia: SIP/2.0/TLS 192.168.1.76:20007;branch=z9hG4bKb886695f-7d04-419f-aa8d-4a46a268ea2d;rport\r\nMax-Forwards: 70\r\nContact: <sip:2000@192.168.1.76:20007;transport=TLS;rinstance=bcc233838acad84f>\r\nTo: \"2000\"<sip:2000@192.168.1.165>\r\nFrom: \"2000\"<sip:2000@192.168.1.165>;tag=mrromqcw\r\nCall-ID: ifjsclwdkhncfvttblybfqdlhjupblvdpryugmuumqppfqmwja\r\nCSeq: 1 REGISTER\r\nUser-Agent: Linksys/SPA941-1.0.0\r\nExpires: 3600\r\nSupported: 100rel\r\nAllow: INVITE, ACK, CANCEL, OPTIONS, BYE, SUBSCRIBE, NOTIFY, REFER, INFO, MESSAGE\r\n\r\n\r\n\r\n  INVITE sip:1000@192.168.1.165 SIP/2.0\r\nVia: SIP/2.0/TLS 192.168.1.76:20006;branch=z9hG4bKe60d5cf1-47c2-42ed-b1b4-7a629e4fe448;rport\r\nMax-Forwards: 70\r\nContact: <sip:2000@192.168.1.76:20006;transport=TLS>\r\nTo: \"1000\"<sip:1000@192.168.1.165>\r\nFrom: \"2000\"<sip:2000@192.168.1.165>;tag=hjuawttr\r\nCall-ID: edjyaewnybtbhpuebralhjiqfvkijhkarbgccouvaauglibpgw\r\nCSeq: 1 INVITE\r\nUser-Agent: Linksys/SPA941-1.0.0\r\nContent-Type: application/sdp\r\nContent-Length : 559\r\n\r\nv=0\r\no=- 1011868713 1011868714 IN IP4 192.168.1.76\r\ns=Ozeki call v1.0.0\r\nc=IN IP4 192.168.1.76\r\nt=0 0\r\nm=audio 20034 RTP/AVP 9 104 98 3 18 8 0 120 101\r\na=rtpmap:9 G722/8000\r\na=fmtp:9 bitrate=64000\r\na=rtpmap:104 G726-16/8000\r\na=rtpmap:98 iLBC/8000\r\na=fmtp:98 mode=20\r\na=rtpmap:3 GSM/8000\r\na=rtpmap:18 G729/8000\r\na=fmtp:18 annexb=no\r\na=rtpmap:8 PCMA/8000\r\na=rtpmap:0 PCMU/8000\r\na=rtpmap:120 opus/48000/2\r\na=fmtp:120 maxplaybackrate=48000;maxaveragebitrate=64000;sprop-maxcapturerate=48000;useinbandfec=1;usedtx=1\r\na=rtpmap:101 telephone-event/8000\r\na=sendrecv\r\n";

            // partition input string to 3 parts
            // first has a keepalive ping and 2.5 sip messages
            // second partition starts in the middle of second message
            // third partitins rest of the message - the first part is skipped because it is controll character and we handel it like a separator between messages
            byte[] bytes1 = Encoding.UTF8.GetBytes(input.Substring(0, 200));
            byte[] bytes2 = Encoding.UTF8.GetBytes(input.Substring(200, 1100));
            byte[] bytes3 = Encoding.UTF8.GetBytes(input.Substring(1300));

            var transportClient = new TCPDepacketizer(new SIP3261Parser());
            var frames = new List<SIPFrame>();

            var frame1 = transportClient.Process(bytes1, bytes1.Length);
            var frame2 = transportClient.Process(bytes2, bytes2.Length);
            var frame3 = transportClient.Process(bytes3, bytes3.Length);

            frames.AddRange(frame1);
            frames.AddRange(frame2);
            frames.AddRange(frame3);

            var pings = frames.Where(f => f.Type == SIPFrame.FrameType.KeepAlivePing).ToArray();
            if (pings.Length != 2)
            {
                throw new Exception($"Expected 2 ping frames, but got {pings.Length}");
            }
            var sipMessages = frames.Where(f => f.Type == SIPFrame.FrameType.SipMessage).ToArray();
            if (sipMessages.Length != 2)
            {
                throw new Exception($"Expected 2 SIP message frames, but got {sipMessages.Length}");
            }
            // The lengths count decoded characters from the first letter of each request line to
            // the end of its body, so the leading spaces that were skipped are not included.
            if (sipMessages[0].Data.Length != 548)
            {
                throw new Exception($"Expected first SIP message frame to have 567 characters, but got {sipMessages[0].Data.Length}");
            }
            if (sipMessages[1].Data.Length != 1017)
            {
                throw new Exception($"Expected second SIP message frame to have 1016 characters, but got {sipMessages[1].Data.Length}");
            }
        }
    }
}
