using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a SIP URI.
    /// </summary>
    public class SIPAddress
    {
        /// <summary>
        /// Set only when a numeric port is parsed from an address; it decides whether Address
        /// includes the port. Setting Port directly does not set it.
        /// </summary>
        bool _portSet;

        /// <summary>
        /// Gets or sets the URI scheme.
        /// </summary>
        /// <example>the expected schemes are "sip", "sips" or an absolute URI.</example>
        public string UriScheme { get; set; }

        /// <summary>
        /// Gets or sets the AddrSpec type (sip, sips attribute of the Contact field).
        /// </summary>
        public AddrSpecType AddrSpecType { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <example>For example: in "sip:bob@biloxi.com:50601" the user name is "bob".</example>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <example>For example: in "&lt;sip:bob@biloxi.com&gt; ;tag=9fxced76sl" the display name is not specified.</example>
        /// <example>In "Bob &lt;sip:bob@biloxi.com&gt; ;tag=9fxced76sl" the display name is "Bob".</example>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets the address in the form of host:port.
        /// </summary>
        /// <example>The address of "sip:bob@biloxi.com:50601" is "biloxi.com:50601".</example>
        public string Address
        {
            get
            {
                // When no port was parsed, only the host is returned even though Port holds the
                // default 5060.
                if (_portSet)
                {
                    return string.Format("{0}:{1}", Host, Port);
                }

                return Host;
            }
            set
            {
                SetHostPort(value);
            }
        }

        /// <summary>
        /// Gets a list of key-value parameters.
        /// </summary>
        public List<SIPParam> Parameters { get; set; }

        /// <summary>
        /// Creates a new empty instance of this class.
        /// </summary>
        public SIPAddress()
        { 
            Parameters = new List<SIPParam>();
        }

        /// <summary>
        /// Creates a new SIP address instance with the given user name and address.
        /// </summary>
        /// <remarks>The display name is assumed to be empty. The URI scheme is 'sip'.</remarks>
        /// <param name="userName">The name of the user as it appears in the SIP URI.</param>
        /// <param name="address">The address in the form of hostname:port</param>
        public SIPAddress(string userName, string address)
            : this(AddrSpecType.Sip, null, userName, address)
        {
        }

        /// <summary>
        /// Creates a new SIP address instance with the given display name, user name and address.
        /// </summary>
        /// <remarks>The URI scheme is 'sip'.</remarks>
        /// <param name="displayName">The display name as it appears in the SIP message.</param>
        /// <param name="userName">The name of the user as it appears in the SIP URI.</param>
        /// <param name="address">The address in the form of hostname:port</param>
        public SIPAddress(string displayName, string userName, string address)
            : this(AddrSpecType.Sip, displayName, userName, address)
        {
        }

        /// <summary>
        /// Creates a new SIP address instance with the given addr-spec type, display name, user name and address.
        /// </summary>
        /// <param name="addrSpecType">The addr-spec type of the SIP address.</param>
        /// <param name="displayName">The display name as it appears in the SIP message.</param>
        /// <param name="userName">The name of the user as it appears in the SIP URI.</param>
        /// <param name="address">The address in the form of hostname:port</param>
        public SIPAddress(AddrSpecType addrSpecType, string displayName, string userName, string address)
        {
            this.AddrSpecType = addrSpecType;

            this.DisplayName = displayName;
            this.UserName = userName;

            // Created before the null check, so the list exists on every instance built through
            // this constructor.
            Parameters = new List<SIPParam>();

            // The host and port must be parsed before the scheme is taken, because SetHostPort
            // reads AddrSpecType, which is assigned above.
            if (address == null) throw new ArgumentException("Parameter 'address' cannot be null.");

            SetHostPort(address);

            UriScheme = AddrSpec.GetUriScheme(addrSpecType, address);
        }

        /// <summary>
        /// Sets the host and port of the URI.
        /// </summary>
        /// <remarks>
        /// If the port is missing the port is set to the default port.
        /// </remarks>
        /// <param name="address">The address as string containing host name and port.</param>
        public void SetHostPort(string address)
        {
            if (AddrSpecType == AddrSpecType.AbsoluteUri)
            {
                // For an absolute URI the part after the first colon becomes both host and user
                // name: "tel:+123" gives "+123". Any further colon-separated parts are dropped.
                string [] parts = address.Split(':');
                if (parts.Length > 1)
                {
                    Host = parts[1];
                    UserName = Host;
                }
                else
                {
                    Host = parts[0];
                    UserName = Host;
                }
            }
            else
            {
                // A colon counts as a port separator only after "]" (bracketed IPv6) or when it is
                // the only colon; a bare IPv6 address such as "2001:db8::1" keeps the whole string
                // as host.
                int checkUntil = address.Length; // zero based index positions
                int colon = address.LastIndexOf(':');
                if (colon > 0)
                {
                    if (address[colon - 1] == ']') checkUntil = colon; // [2001:db8:85a3:8d3:1349:8a2e:370:7348]:443
                    else if (address.Substring(0, colon).LastIndexOf(':') == -1) checkUntil = colon; // example.net:44322                        
                }

                Host = address.Substring(0, checkUntil);
                // The default applies whenever no port is parsed, including on reassignment; an
                // earlier parsed port is reset unless the new address carries one.
                Port = 5060;

                int port;
                // A separator with a non-numeric tail, as in "example.net:abc", leaves the host as
                // "example.net" and the port at 5060 with _portSet false.
                if (address.Length > checkUntil && Int32.TryParse(address.Substring(colon + 1), out port))
                {
                    Port = port;
                    _portSet = true;
                }
            }
        }

        /// <summary>
        /// Returns the value of the specified parameter. 
        /// </summary>
        /// <remarks>
        /// Note that the parameter string is case-insensitive.
        /// If the parameter was not found, the method returns null.
        /// </remarks>
        public string GetParam(string paramName)
        {
            // Lowercasing both sides gives a case-insensitive match; the first match wins when a
            // name repeats.
            string lowerName = paramName.ToLower();

            foreach (SIPParam p in Parameters)
            {
                if (p.Name.ToLower() == lowerName)
                {
                    return p.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a list of parameters with the specified name. 
        /// </summary>
        /// <remarks>
        /// Note that the parameters are case-insensitive.
        /// If the parameter name was not found, the method returns an empty list.
        /// </remarks>
        public List<string> GetParams(string paramName)
        {
            string lowerName = paramName.ToLower();

            // Keeps every value of a repeated name in list order, unlike GetParam, which returns
            // only the first.
            List<SIPParam> found = Parameters.FindAll(x =>
            {
                return (x.Name.ToLower() == lowerName);
            });

            if (found.Count > 0)
            {
                return found.Select(sipParam => sipParam.Value).ToList();
            }

            return new List<string>();            
        }

        /// <summary>
        /// Creates a new SIP address instance from the given SIP URI.
        /// <remarks>The returned SIP message is null if the URI syntax is incorrect.
        /// Note that the display name of the ruturned SIP address instance is not set.
        /// The AddrSpecType and UriScheme properties is set of the returned SIP address instance.</remarks>
        /// /// </summary>
        public static SIPAddress Create(string uri)
        {
            string hostPort;
            AddrSpecType specType;

            // The longer "sips:" prefix must be tested first, since a "sip:" test would not match
            // it anyway, but this order keeps the two prefixes apart clearly.
            if (uri.ToLower().StartsWith("sips:"))
            {
                specType = AddrSpecType.Sips;
                hostPort = uri.Substring(5);
            }
            else if (uri.ToLower().StartsWith("sip:"))
            {
                specType = AddrSpecType.Sip;
                hostPort = uri.Substring(4);
            }
            else
            {
                specType = AddrSpecType.AbsoluteUri;
                hostPort = uri;
            }

            string userName = null;
            string address;

            // More than one "@" is rejected with null; with none, the user name stays null.
            string[] parts = hostPort.Split('@');
            if (parts.Length == 1)
            {
                address = parts[0];
            }
            else if (parts.Length == 2)
            {
                userName = parts[0];
                address = parts[1];
            }
            else
            {
                return null;
            }

            // Any ";param" text stays inside the address here; nothing splits it into Parameters.
            return new SIPAddress(specType, null, userName, address);
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        public SIPAddress Clone()
        {
            // Address carries the port only when it was parsed, so a clone of an address with a
            // default port also has _portSet false.
            SIPAddress address = new SIPAddress(AddrSpecType, DisplayName, UserName, Address);

            // param
            foreach (SIPParam p in Parameters)
            {
                address.Parameters.Add(new SIPParam(p.Name, p.Value));
            }
            return address;
        }

        /// <summary>
        /// Returns true if the user name, the host and the port of the two addresses are the same.
        /// </summary>
        public bool PartiallyEquals(SIPAddress other)
        {
            if (other == null) return false;

            // Comparison is ordinal and case-sensitive for user and host; parameters, display name
            // and scheme are ignored.
            if (UserName != other.UserName) return false;
            if (Host != other.Host) return false;
            if (Port != other.Port) return false;

            return true;
        }

        /// <summary>
        /// Returns the string presentation of the SIP address.
        /// </summary>
        public string GetFormattedString()
        {
            if (AddrSpecType == AddrSpecType.AbsoluteUri)
            {
                return string.Format("{0}:{1}", UriScheme, Address);
            }
            // AddrSpecType is formatted through the enum's ToString, so the scheme shows as the
            // enum member's name.
            return string.Format("{0} <{1}:{2}@{3}>", DisplayName, AddrSpecType, UserName, Address);
        }

        /// <summary>
        /// Returns true if the two SIP addresses are the same.
        /// </summary>
        /// <remarks>Note that this method compares all properties of the instances.</remarks>
        public override bool Equals(object obj)
        {
            SIPAddress other = obj as SIPAddress;
            if (other == null)
            {
                return false;
            }

            // partially equals
            if (!PartiallyEquals(other))
            {
                return false;
            }

            // params
            if (!EnumUtils.StructuralEquality(Parameters, other.Parameters))
            {
                return false;
            }

            // display-name
            if (DisplayName != other.DisplayName)
            {
                return false;
            }

            // addr-spec type ("sip" "sips")
            if (AddrSpecType != other.AddrSpecType)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the hash code of the instance.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (UserName != null)
            {
                hash += UserName.GetHashCode();
            }
            // Uses only fields that Equals also compares, so equal addresses get equal hashes; a
            // null Host throws here.
            return AddrSpecType.GetHashCode() + hash + Host.GetHashCode() + Port.GetHashCode();
        }

        /// <summary>
        /// Returns the string presentation of the address.
        /// </summary>
        public override string ToString()
        {
            if (AddrSpecType == AddrSpecType.AbsoluteUri)
            {
                return string.Format("{0}:{1}", UriScheme, Address);
            }
            // Without a user name the "@" is left out: "Bob <Sip:example.net>".
            if (UserName == null)
            {
                return string.Format("{0} <{1}:{2}>", DisplayName, AddrSpecType, Address);
            }            
            return string.Format("{0} <{1}:{2}@{3}>", DisplayName, AddrSpecType, UserName, Address);
        }

        /// <summary>
        /// Modifies the value of the specified SIP URI parameter.
        /// </summary>
        /// <remarks>
        /// If the specified parameter was not yet added to the list it is added else only the value is modified.
        /// </remarks>
        /// <param name="name">The name of the parameter to add or update.</param>
        /// <param name="value">The value of the parameter.</param>
        public void AddOrUpdateParam(string name, string value)
        {
            string lowerName = name.ToLower();
            bool modified = false;

            foreach (SIPParam p in Parameters)
            {
                // Only the first match is updated; later duplicates of the name keep their old
                // values.
                if (p.Name.ToLower() == lowerName)
                {
                    p.Value = value;
                    modified = true;
                    break;
                }
            }

            if (modified)
            {
                return; // already updated, nothing else to do
            }

            // A new parameter keeps the caller's original casing.
            Parameters.Add(new SIPParam(name, value));
        }
    }
}
