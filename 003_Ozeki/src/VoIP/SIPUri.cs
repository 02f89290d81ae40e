using Ozeki.Common;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Only properties with private setters are shown and there is no constructor here, so every
    /// value keeps its default.
    /// </summary>
    internal class SIPUri
    {
        /// <summary>
        /// Uri represents information for secure connection (i.e. 'sips' or 'sip' base Uri header is present)
        /// </summary>
        public bool Secure { get; private set; }
        /// <summary>
        /// Username information of Uri
        /// </summary>
        public string Username { get; private set; }
        /// <summary>
        /// Password information of the Uri. If password is not present, then the value is null.
        /// </summary>
        public string Password { get; private set; }
        /// <summary>
        /// Host information of the Uri.
        /// Host information can be an IP address or domain name
        /// </summary>
        public string Host { get; private set; }
        /// <summary>
        /// Is the port number. If port is not present in the Uri, then the port is -1.
        /// </summary>
        public int Port { get; private set; }
        /// <summary>
        /// List of Uri Parameters.
        /// It is possible to have empty list of Uri Parameters.
        /// </summary>
        public IEnumerable<UriParameter> UriParameters { get; private set; }
        /// <summary>
        /// List of Uri Headers.
        /// It is possible to have empty list of Uri headers.
        /// </summary>
        public IEnumerable<OzTuple<string, string>> Headers { get; private set; }
    }
}
