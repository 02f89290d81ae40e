/*
 * Parses a comma-separated list of method names into a PublicHeader.
 */
using System.Collections.Generic;

namespace Ozeki.Camera
{
    class PublicParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            SkipSpaces();
            List<RtspMethod> methods = new List<RtspMethod>();
            string methodName = string.Empty;
            do 
            {
                methodName = PUntil(',');
                SkipSpaces();
                if (string.IsNullOrEmpty(methodName))
                    break;

                RtspMethod method = RtspMethodEx.AsRtspMethod(methodName);
                // Names that map to RtspMethod.NONE are skipped rather than treated as an error,
                // so the list keeps only recognised methods.
                if (method != RtspMethod.NONE)
                {
                    methods.Add(method);
                }

                // The loop ends when no comma follows a name or a name is empty. A PublicHeader is
                // returned in every case, possibly with an empty list.
                if (!PChar(','))
                    break;
                SkipSpaces();
            } while (true);


            return new PublicHeader(methods);
        }
    }
}
