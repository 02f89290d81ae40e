/*
 * Parses one name-value pair into a GenericRtspHeader, using the separator given at construction
 * ('=' by default). The name is read up to the separator, the separator itself is required, and
 * the value is read up to a double quote.
 */
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// Takes a name-value pair and returns it as a generic header.
    /// </summary>
    class NameValueParser : LLParser<GenericRtspHeader>
    {
        private char _parserChar;

        internal NameValueParser(char parserChar = '=')
        {
            _parserChar = parserChar;
        }

        protected override GenericRtspHeader ParseFunction()
        {
            SkipSpaces();
            string parameter = PUntil(_parserChar);
            if (string.IsNullOrEmpty(parameter))
                return null;

            SkipSpaces();
            if (!PChar(_parserChar))
                return null;

            SkipSpaces();
            // PChar's result is ignored, so a missing opening quote does not reject the pair.
            PChar('"');

            SkipSpaces();
            string value = PUntil('"');
            // An empty value rejects the pair, just as an empty name does.
            if (string.IsNullOrEmpty(value))
                return null;

            return new GenericRtspHeader(parameter, value);
        }
    }
}
