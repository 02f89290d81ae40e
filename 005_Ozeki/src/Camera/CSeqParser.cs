/*
 * Parses a CSeq header value as a number into a CSeqHeader; no number read gives null.
 */
namespace Ozeki.Camera
{
    class CSeqParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            int? number = PInt();
            if (!number.HasValue)
                return null;

            return new CSeqHeader(number.Value);
        }
    }
}
