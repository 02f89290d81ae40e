/*
 * Parses one RTSP message. The first line is tried as a request line and then as a response status
 * line. After that, "Name: value" lines are read in turn, and each value goes to the parser the
 * factory picks for that name; headers with no parser or a failed parse are dropped. When reading
 * stops at a non-header line that is not the end of the text, the body is read using the
 * Content-Length header already collected. GetSSRC, GetSession and GetRange search raw strings and
 * do not use the cursor.
 */
using System;
using System.Text.RegularExpressions;
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// RTSP parser.
    /// </summary>
    public class RtspParser : LLParser<AbstractRtspMessage>, IRtspParser
    {
        /// <summary>
        /// Matches a header name at the cursor. ':' and spaces are outside the set, so the match
        /// stops right before the colon.
        /// </summary>
        private static Regex PHeaderRegex = new Regex(@"^[A-Za-z0-9\-\.!%\*_\+`\'~\@\""\<\>]+", RegexOptions.Compiled);
        private RtspHeaderParserFactory headerParserFactory;

        /// <summary>
        /// Creates RTSP parser.
        /// </summary>
        public RtspParser()
        {
            headerParserFactory = new RtspHeaderParserFactory();
        }

        /// <summary>
        /// Parses the message.
        /// </summary>
        /// <returns>The parsed message.</returns>
        protected override AbstractRtspMessage ParseFunction()
        {
            string? line = PGetLine();
            PCrLf();

            // A null result means the line is not a request, so it is then tried as a response
            // status line.
            AbstractRtspMessage? message = new RequestParser().Parse(line);

            if (message == null)
            {
                message = new ResponseParser().Parse(line);
            }

            if (message == null)
            {
                // An unrecognised first line means there is no message at all.
                return null;
            }

            PCrLf();
            string? header;

            while (true)
            {
                header = PRegex(PHeaderRegex);

                if (header == null)
                {
                    // No header name and no text left means the message has no body.
                    if (EndOfString())
                    {
                        break;
                    }

                    // The cursor is on the blank line before the body, since the previous header
                    // line's ending was already consumed.
                    CreateSDP(message);
                    break;
                }

                SkipSpaces();

                if (PChar(':') == false)
                {
                    // A name without a following colon ends header reading, and no body is read.
                    break;
                }

                SkipSpaces();

                BaseRtspHeader boutHeader = null;
                string? data = PGetLine();
                PCrLf();

                // An unknown name gives no parser, but its line was already consumed, so the loop
                // moves on to the next header.
                RtspHeaderParser? headerParser = headerParserFactory.Create(header, data);

                if (headerParser != null)
                {
                    // The parser sees only this line's value, not the message cursor.
                    boutHeader = headerParser.Parse(data);
                }

                if (boutHeader != null)
                {
                    message.AddHeader(boutHeader);
                }
            }

            return message;
        }

        private void CreateSDP(AbstractRtspMessage message)
        {
            ContentLengthHeader contentLengthHeader = message.GetHeader<ContentLengthHeader>();

            if (contentLengthHeader == null)
            {
                return;
            }

            // The blank line separating headers and body is still at the cursor; the body is the
            // Content-Length characters after it.
            PCrLf();
            string body = PBody(contentLengthHeader.ContentLength);

            message.SetBody(body);
        }

        /// <summary>
        /// A length of -1 gives an empty body. Otherwise at most contentLength characters are
        /// taken. With 120 characters remaining and a length of 100, the first 100 are returned. If
        /// the remaining text is that long or shorter, all of it is returned.
        /// </summary>
        private string PBody(int contentLength)
        {
            if (contentLength == -1)
            {
                return string.Empty;
            }

            // The start is saved so the cursor can be set just past the taken body.
            int originalIdx = Idx;
            string remaining = GetRemains();

            if (remaining.Length == contentLength)
            {
                return remaining;
            }
            else if (remaining.Length < contentLength)
            {
                return remaining;
            }
            else
            {
                remaining = remaining.Substring(0, contentLength);
            }

            Idx = originalIdx + contentLength;

            return remaining;
        }

        public string GetSSRC(string content)
        {
            string ssrc = string.Empty;

            if (content.Contains("ssrc="))
            {
                // Adding 5, the length of "ssrc=", makes index the first character of the value.
                // For "ssrc=1A2B;mode=play" the result is "1A2B". Matching is case-sensitive.
                int index = content.IndexOf("ssrc=", StringComparison.Ordinal) + 5;
                // The ssrc runs to the next ';' (parameter), ',' (transport spec) or line end, or to
                // the end of the content; the spaces around it are dropped.
                int end = content.IndexOfAny(new[] { ';', ',', '\r', '\n' }, index);
                ssrc = content.Substring(index, (end < 0 ? content.Length : end) - index).Trim();
            }

            return ssrc;
        }

        public string GetSession(string content)
        {
            string session = string.Empty;

            if (content.Contains("session:"))
            {
                // Adding 8, the length of "session:", points at the id. Only the lowercase
                // "session:" is found, because Contains and IndexOf compare ordinally.
                int index = content.IndexOf("session:", StringComparison.Ordinal) + 8;
                // The id runs to the next ';' (a timeout follows) or line end, or to the end of the
                // content; the spaces around it are dropped.
                int end = content.IndexOfAny(new[] { ';', '\r', '\n' }, index);
                session = content.Substring(index, (end < 0 ? content.Length : end) - index).Trim();
            }

            return session;
        }

        /// <summary>
        /// Returns the text between "a=range:" and the next '\r'. For "a=range:npt=0-\r\n" the
        /// result is "npt=0-". If no '\r' follows, the result stays empty.
        /// </summary>
        public string GetRange(string content)
        {
            string range = string.Empty;
            
            if (content.Contains("a=range:"))
            {
                int index = content.IndexOf("a=range:", StringComparison.Ordinal);
                int length = content.Length;
                index = index + 8;

                int start = index;
                for (; index < length; index++)
                {
                    if (content[index].ToString() == "\r")
                    {
                        int rangeLength = index - start;
                        range = content.Substring(start, rangeLength);
                        return range;
                    }
                }
            }

            return range;
        }
    }
}
