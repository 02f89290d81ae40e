/*
 * Parses a Range value of the form type=start-end into a RangeHeader, such as a start of 0 with an
 * empty end.
 */
namespace Ozeki.Camera
{
    class RangeParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            string rangeType = PToken();
            if (string.IsNullOrEmpty(rangeType))
                return null;

            RtspRangeType type = RtspRangeTypeEx.AsRtspRangeType(rangeType);
            if (type == RtspRangeType.None)
                return null;

            SkipSpaces();
            if (!PChar('='))
                return null;

            SkipSpaces();
            string startRange = PUntil('-');
            if (string.IsNullOrEmpty(startRange))
                return null;

            // The dash is required even when the range is open-ended, and the start must be
            // non-empty.
            if (!PChar('-'))
                return null;

            // The end is not checked, so whatever PWord returns, including an empty string, is
            // stored.
            string endRange = PWord();

            return new RangeHeader(type, startRange, endRange);
        }
    }
}
