using System.Text.RegularExpressions;

namespace Ozeki.Common
{
    /// <summary>
    /// A hand-written top-down (LL) parser over one string: a subclass reads its input through the
    /// protected P* helpers from a cursor that only moves forward when a helper matches.
    /// </summary>
    /// <typeparam name="T">The type the parser builds; a failed parse gives null.</typeparam>
    public abstract class LLParser<T>
    {
        private string _input = string.Empty;

        /// <summary>
        /// The position of the cursor in the input.
        /// </summary>
        protected int Idx { get; set; }

        /// <summary>
        /// The input from the cursor to its end (the cursor does not move).
        /// </summary>
        protected string Rest
        {
            get { return EndOfString() ? string.Empty : _input.Substring(Idx); }
        }

        /// <summary>
        /// Parses the given text from its start; null input counts as empty.
        /// </summary>
        /// <param name="input">The text to parse.</param>
        /// <returns>What the text holds, or null when it does not match.</returns>
        public T Parse(string input)
        {
            _input = input ?? string.Empty;
            Idx = 0;
            return ParseFunction();
        }

        /// <summary>
        /// Reads the input from the cursor and builds the result.
        /// </summary>
        protected abstract T ParseFunction();

        /// <summary>
        /// Skips spaces and tabs (not line ends).
        /// </summary>
        protected void SkipSpaces()
        {
            while (!EndOfString() && (_input[Idx] == ' ' || _input[Idx] == '\t'))
                Idx++;
        }

        /// <summary>
        /// Reads the given character if it stands at the cursor.
        /// </summary>
        protected bool PChar(char c)
        {
            if (EndOfString() || _input[Idx] != c)
                return false;

            Idx++;
            return true;
        }

        /// <summary>
        /// Reads the given text if it stands at the cursor (case-sensitive).
        /// </summary>
        protected bool PString(string s)
        {
            if (Idx + s.Length > _input.Length || string.CompareOrdinal(_input, Idx, s, 0, s.Length) != 0)
                return false;

            Idx += s.Length;
            return true;
        }

        /// <summary>
        /// Reads a run of decimal digits; null (and the cursor unmoved) when there is none or it
        /// does not fit an int.
        /// </summary>
        protected int? PInt()
        {
            int start = Idx;
            while (!EndOfString() && char.IsAsciiDigit(_input[Idx]))
                Idx++;

            if (int.TryParse(_input.AsSpan(start, Idx - start), out int value))
                return value;

            Idx = start;
            return null;
        }

        /// <summary>
        /// Reads up to the next space, tab or line end.
        /// </summary>
        protected string PWord()
        {
            return PWhile(c => c != ' ' && c != '\t' && c != '\r' && c != '\n');
        }

        /// <summary>
        /// Reads a token: visible ASCII characters other than the separators of RFC 2616
        /// (()&lt;&gt;@,;:\"/[]?={}).
        /// </summary>
        protected string PToken()
        {
            return PWhile(c => c > ' ' && c < 127 && "()<>@,;:\\\"/[]?={}".IndexOf(c) < 0);
        }

        /// <summary>
        /// Reads up to (not over) the given character, or to the end when it does not follow.
        /// </summary>
        protected string PUntil(char c)
        {
            return PWhile(x => x != c);
        }

        /// <summary>
        /// Reads up to (not over) the end of the line.
        /// </summary>
        protected string PGetLine()
        {
            return PWhile(c => c != '\r' && c != '\n');
        }

        /// <summary>
        /// Reads one line end (CRLF, or a bare LF or CR).
        /// </summary>
        protected bool PCrLf()
        {
            if (PString("\r\n"))
                return true;

            return PChar('\n') || PChar('\r');
        }

        /// <summary>
        /// Reads what the regular expression matches at the cursor (anchor it with ^); null when
        /// it does not match there.
        /// </summary>
        protected string PRegex(Regex regex)
        {
            Match match = regex.Match(Rest);
            if (!match.Success || match.Index != 0)
                return null;

            Idx += match.Length;
            return match.Value;
        }

        /// <summary>
        /// True when the cursor is at the end of the input.
        /// </summary>
        protected bool EndOfString()
        {
            return Idx >= _input.Length;
        }

        /// <summary>
        /// The input from the cursor to its end (the cursor does not move).
        /// </summary>
        protected string GetRemains()
        {
            return Rest;
        }

        private string PWhile(Func<char, bool> accept)
        {
            int start = Idx;
            while (!EndOfString() && accept(_input[Idx]))
                Idx++;

            return _input.Substring(start, Idx - start);
        }
    }
}
