using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// Takes an RtpInfo parameter.
    /// </summary>
    class RtpInfoParamParser : LLParser<RtpInfoParam>
    {
        protected override RtpInfoParam ParseFunction()
        {
            SkipSpaces();
            // Expects name=integer; only seq and rtptime are known, matched without regard to
            // case, and any other name gives null.
            string parameter = PToken();
            if (string.IsNullOrEmpty(parameter))
                return null;

            SkipSpaces();
            if (!PChar('='))
                return null;

            SkipSpaces();
            // The value is read as an unsigned 32-bit number, the range of an RTP timestamp; a seq
            // above int range gives null.
            if (!uint.TryParse(PToken(), out uint value))
                return null;

            switch (parameter.Trim().ToUpper())
            {
                case "SEQ":
                    return value <= int.MaxValue ? new RtpInfoSeqParam((int)value) : null;
                case "RTPTIME":
                    return new RtpInfoRtpTimeParam(unchecked((int)value));
                default:
                    break;
            }
            return null;
        }
    }
}
