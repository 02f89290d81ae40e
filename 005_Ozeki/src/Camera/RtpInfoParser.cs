/*
 * Parses an RTP-Info header value into RtpInfo entries and returns them in an RtpInfoHeader. Parse
 * resets the shared _rtpInfos list and starts InnerParse, which reads a url segment and hands the
 * following parameters to GetParameters. When a parameter segment holds commas, each piece after
 * the first is passed back into InnerParse as a new url, so the two methods recurse over one
 * shared parser cursor. Each nested call continues from where the previous one stopped.
 */
using System.Collections.Generic;

namespace Ozeki.Camera
{
    internal class RtpInfoParser : RtspHeaderParser
    {
        /// <summary>
        /// Collects entries across all recursive InnerParse calls; Parse recreates it before each
        /// run.
        /// </summary>
        private List<RtpInfo> _rtpInfos;
        
        protected override BaseRtspHeader Parse()
        {
            _rtpInfos = new List<RtpInfo>();
            InnerParse(string.Empty);
            // Nested entries are added before the entry that found them. For
            // "url=a;seq=1,url=b;seq=2", b is added first and then a, giving [b, a]. Reversing
            // restores header order [a, b].
            _rtpInfos.Reverse();
            return new RtpInfoHeader(_rtpInfos);
        }

        private void InnerParse(string info)
        {
            SkipSpaces();
            // An empty info means the url is read from the cursor up to ';'. A non-empty one is a
            // comma piece handed over by GetParameters, and the cursor stays put.
            string url = string.IsNullOrEmpty(info) ? PUntil(';') : info;

            RtpInfo rtpInfo = GetUrl(url);

            if (rtpInfo == null)
            {
                return;
            }

            GetParameters(rtpInfo);
            _rtpInfos.Add(rtpInfo);
        }

        private RtpInfo GetUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            string[] parts = url.Split('=');
            List<string> urlComponents = new List<string>();

            for (int i = 1; i < parts.Length; i++)
            {
                urlComponents.Add(parts[i]);
            }

            return new RtpInfo(string.Join("=", urlComponents));
        }

        private void GetParameters(RtpInfo rtpInfo)
        {
            SkipSpaces();
            // Without a ';' after the url, the entry has no parameters but is still added by
            // InnerParse.
            if (!PChar(';'))
            {
                return;
            }

            RtpInfoParamParser parser = new RtpInfoParamParser();
            List<RtpInfoParam> rtpInfos = new List<RtpInfoParam>();

            while (true)
            {
                string parameters = PUntil(';');

                if (string.IsNullOrEmpty(parameters))
                {
                    break;
                }

                // Only the first comma piece is a parameter of this entry. The remaining pieces
                // start new entries, which recurse and may consume later parameters from the
                // cursor.
                string[] extendedUrls = parameters.Split(',');
                RtpInfoParam infoParam = parser.Parse(extendedUrls[0]);
                rtpInfos.Add(infoParam);

                if (extendedUrls.Length > 1)
                {
                    for (int i = 1; i < extendedUrls.Length; i++)
                    {
                        InnerParse(extendedUrls[i]);
                    }
                }

                // Consumes the separator before the next parameter. The loop ends when PUntil
                // yields nothing.
                PChar(';');
            }

            // Parameters are attached only after the loop, after any nested entries were already
            // added to the list.
            foreach (RtpInfoParam rtpInfoParam in rtpInfos)
            {
                rtpInfo.AddRtpInfo(rtpInfoParam);
            }
        }
    }
}
