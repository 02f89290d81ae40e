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
            // The value must fit an int, so an RTP time above int range gives null if PInt fails
            // on it.
            int? value = PInt();
            if (!value.HasValue)
                return null;

            switch (parameter.Trim().ToUpper())
            {
                case "SEQ":
                    return new RtpInfoSeqParam(value.Value);
                case "RTPTIME":
                    return new RtpInfoRtpTimeParam(value.Value);
                default:
                    break;
            }
            return null;
        }
    }
}
