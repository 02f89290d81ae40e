/*
 * Details learned about a remote user agent: its contact, allowed methods and User-Agent string,
 * refreshed from an OPTIONS result or from a request's headers.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	public class SIPUserAgentDetails
	{
        public SIPAddress Contact
        {
            get;
            internal set;
        }

        public IEnumerable<string> AllowedMethods
        {
            get; set;
        }

        public string UserAgent
        {
            get; set;
        }

		public SIPUserAgentDetails()
		{
            this.AllowedMethods = new List<string>();        
		}

        public void Update(OptionsResult optionsResult)
        {
            // A null method list becomes an empty one, while an empty UserAgent keeps the previous
            // value.
            this.AllowedMethods = optionsResult.AllowedMethods ?? new List<string>();
            if (!string.IsNullOrEmpty(optionsResult.UserAgent))
                this.UserAgent = optionsResult.UserAgent;
        }

        public void Update(Request req)
        {
            Header h;
            foreach (var b in req.Headers)
            {
                if (b is UserAgentHeader)
                {
                    h = b as UserAgentHeader;
                    var uah = h as UserAgentHeader;
                    if(!string.IsNullOrEmpty(uah.Value))
                      this.UserAgent = uah.Value;
                    // Only the first User-Agent header is looked at; if its value is empty the
                    // search still ends and UserAgent stays unchanged.
                    return;
                }
            }
        }
    }
}
