namespace Ozeki.VoIP
{
    /// <summary>
    /// Object describing a subscriber.
    /// </summary>
    public class Account
    {
        public string DisplayName
        {
            get;
            private set;
        }

        public string UserName
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains host name which can be IP and port or FQDN and port.
        /// </summary>
        public string HostName
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor of the Account object.
        /// </summary>
        /// <param name="displayName">The name displayed to subscribers.</param>
        /// <param name="userName">The username of the subscriber.</param>
        /// <param name="domain">The domain and port. Format: Ip:Port or Fqdn:Port</param>
        public Account(string displayName, string userName, string domain)
        {
            DisplayName = displayName;
            // A null user name becomes empty, so ToString and SIPAddress never see null.
            UserName = userName ?? "";
            HostName = domain;

            // When no port is given, 5060 is added, so "pbx.local" becomes "pbx.local:5060". Any
            // colon counts as a port already present, and a null domain throws here.
            if (!HostName.Contains(":"))
            {
                HostName += ":5060";
            }
        }

        /// <summary>
        /// Constructor of the Account object.
        /// </summary>
        /// <param name="displayName">The name displayed to subscribers.</param>
        /// <param name="userName">The username of the subscriber.</param>
        /// <param name="domain">The domain. Format: Ip or Fqdn </param>
        /// <param name="port"> The port to send the messages through.</param>
        public Account(string displayName, string userName, string domain, int port)
        {
            DisplayName = displayName;
            UserName = userName ?? "";
            // A port already in the domain wins over the port argument.
            HostName = domain.Contains(":") ? domain : domain + ":" + port;
        }


        /// <summary>
        /// Overrides the ToString function.
        /// </summary>
        /// <returns>Returns the string representation of the object.</returns>
        public override string ToString()
        {
            return $"{UserName}@{HostName}";
        }
    }
}
