/*
 * Extension methods that convert the parsed header types (NameAddress, AddrSpec, Contact,
 * ContactParam, To, From) into SIPAddress and back, build a Contact header or request-URI text
 * from a SIPAddress, and compare two contact addresses. The To, From, Contact and ContactParam
 * conversions all lead to the AddrSpec overload, which creates the address and copies URI
 * parameters; the NameAddress overload then adds the display name. The rinstance and transport URI
 * parameters drive ContactCompare, while ToContactHeader rebuilds the transport parameter from a
 * TransportType instead of copying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public static class InternalSIPAddressEx
    {
        public static string GetRInstance(this SIPAddress address)
        {
            return address.GetParam("rinstance");
        }

        /// <summary>
        /// Collects every rinstance value in parameter order; the list is empty, never null, when
        /// there is none, so ContactCompare can loop over it directly.
        /// </summary>
        public static List<string> GetRInstances(this SIPAddress address)
        {
            return address.GetParams("rinstance");
        }

        public static Ozeki.Network.TransportType GetTransport(this SIPAddress address)
        {
            // The raw transport parameter, or null when it is absent, is passed to
            // TransportTypeEx.FromString.
            return Ozeki.Network.TransportTypeEx.FromString(address.GetParam("transport"));
        }

        /// <summary>
        /// Both rinstance lists are read first, so a null other fails here, before PartiallyEquals
        /// can return false for it.
        /// </summary>
        public static bool ContactCompare(this SIPAddress address, SIPAddress other)
        {
            List<string> rinstance1 = address.GetRInstances();
            List<string> rinstance2 = other.GetRInstances();

            // User name, host or port differ: a single rinstance value found on both sides is
            // enough, e.g. rinstance=a1 on both with different ports returns true.
            if(!address.PartiallyEquals(other))
            {
                // if rinstance tag is set and one of them is the same, contacts are equal
                foreach(string a in rinstance1)
                {
                    foreach (string b in rinstance2)
                    {
                        if (a == b)
                            return true;
                    }
                }

                // Without a shared rinstance, a differing user name, host or port makes the
                // contacts unequal.
                if (address.UserName != other.UserName) return false;
                if (address.Host != other.Host || address.Port != other.Port) return false;

                return true;
            }

            // Same user name, host and port: the contacts still need at least one common rinstance
            // value.
            bool equal = false;
            foreach(string a in rinstance1)
            {
                foreach(string b in rinstance2)
                {
                    if (a == b)
                    {
                        equal = true;
                        break;
                    }
                }
                if (equal)
                    break;
            }

            // Two addresses without any rinstance also count as matching; rinstance=a1 on one side
            // and none on the other stays unequal and returns false below.
            if (rinstance1.Count == 0 && rinstance2.Count == 0)
                equal = true;

            if (!equal) return false;


            // port and host are equal
            // check transports

            TransportType transport1 = address.GetTransport();
            TransportType transport2 = other.GetTransport();
            
            // Matching rinstance state is not enough on its own; the transports parsed from each
            // transport parameter must be equal too.
            if (transport1 != transport2) return false;

            return true;
        }


        /// <summary>
        /// Creates a SIPAddress from NameAddres.
        /// </summary>
        /// <param name="addr">The instance.</param>
        public static SIPAddress ToSIPAddress(this NameAddress addr)
        {
            SIPAddress x = ToSIPAddress(addr.AddrSpec);
            x.DisplayName = addr.DisplayName;
            return x;
        }

        /// <summary>
        /// Creates a SIPAddress from AddrSpec.
        /// </summary>
        /// <param name="addr">The instance.</param>
        public static SIPAddress ToSIPAddress(this AddrSpec addr)
        {
            // The display name is left null; the SIPAddress constructor splits addr.Address into
            // host and port and throws ArgumentException when it is null.
            SIPAddress address = new SIPAddress(addr.Type, null, addr.Username, addr.Address);
            
            foreach (UriParameter p in addr.UriParameters)
            {
                // AddOrUpdateParam matches names case-insensitively, so repeated parameters
                // collapse into one entry holding the last value, e.g. rinstance=a;RINSTANCE=b
                // gives a single rinstance=b.
                address.AddOrUpdateParam(p.Name, p.Value);
            }
            return address;

        }


        /// <summary>
        /// Creates a SIPAddress from a Contact.
        /// </summary>
        public static SIPAddress ToSIPAddress(this Contact contact)
        {
            // A wildcard Contact names no address, so null is returned.
            if (contact.IsStar) return null;

            // Only the first ContactParam is converted; First throws InvalidOperationException on
            // an empty list, and the null check covers a null first element.
            ContactParam param = contact.ContactParam.First();
            if (param == null) return null;
            
            if (param.NameAddress != null)
            {
                return ToSIPAddress(param.NameAddress);
            }

            return ToSIPAddress(param);
        }

        /// <summary>
        /// Creates a SIPAddress from a ContactParam.
        /// </summary>
        public static SIPAddress ToSIPAddress(this ContactParam contact)
        {
            if (contact.NameAddress != null)
            {
                return ToSIPAddress(contact.NameAddress);
            }
            return ToSIPAddress(contact.AddrSpec);
        }


        /// <summary>
        /// Creates a SIPAddress from To.
        /// </summary>
        public static SIPAddress ToSIPAddress(this To to)
        {
            // The name-addr form is preferred so the display name is kept; otherwise only the bare
            // addr-spec is available.
            if (to.NameAddress != null)
            {
                return ToSIPAddress(to.NameAddress);
            }
            return ToSIPAddress(to.AddrSpec);
        }

        /// <summary>
        /// Creates a SIPAddress from From.
        /// </summary>
        public static SIPAddress ToSIPAddress(this From from)
        {
            if (from.NameAddress != null)
            {
                return ToSIPAddress(from.NameAddress);
            }
            return ToSIPAddress(from.AddrSpec);
        }
        
        /// <summary>
        /// Creates a NameAddress from SIPAddress.
        /// </summary>
        /// <param name="address">The instance.</param>
        public static NameAddress ToNameAddress(this SIPAddress address)
        {
            AddrSpec spec = address.AsAddrSpec();
            return new NameAddress(address.DisplayName, spec);
        }

        public static Contact ToContactHeader(this SIPAddress address, int? expires = null)
        {
            TransportType type = address.GetTransport();
            return ToContactHeader(address, address.AddrSpecType, type, expires);
        }

        /// <summary>
        /// Creates a Contact from SIPAddress.
        /// </summary>
        /// <param name="address">The instance.</param>
        public static Contact ToContactHeader(this SIPAddress address, AddrSpecType addSpecType, TransportType transportType, int? expires = null)
        {
            // The Transport object is needed only for its Token, the text written into the
            // transport URI parameter.
            Transport transport = Transport.CreateTransport(transportType);

            List<UriParameter> list = new List<UriParameter>();

            // transport parameter
            if (transportType != TransportType.Udp)
            {
                // UDP is written with no transport parameter; any other type puts transport=token
                // first in the list.
                list.Add(new UriParameter("transport", transport.Token));
            }

            foreach (SIPParam p in address.Parameters)
            {
                // Any transport parameter already on the address is dropped whatever its case, so
                // the derived one is the only one and a UDP contact ends up with none.
                if (p.Name.ToLower() == "transport") continue;
                list.Add(new UriParameter(p.Name, p.Value));
            }

            AddrSpec spec = new AddrSpec(addSpecType, address.UserName, address.Address, list, null);
            spec.EscapeUsername();

            List<GenericParam> list2 = new List<GenericParam>();

            // expires becomes a Contact header parameter, not a URI parameter, e.g. 3600 gives
            // expires=3600; null leaves it out.
            if (expires != null)
            {
                list2.Add(new GenericParam("expires", expires.ToString()));
            }

            return new Contact(new ContactParam(spec, list2));
        }

        /// <summary>
        /// Returns the RequestUri of the instance.
        /// </summary>
        public static string AsRequestUri(this SIPAddress address)
        {
            // Parameters are joined as name=value in list order, separated by semicolons; a null
            // value gives just name=. Absolute URIs ignore them.
            string parameters = string.Empty;
            foreach(SIPParam p in address.Parameters)
            {
                if (parameters.Length > 0)
                    parameters += ";";
                parameters += p.Name + "=" + p.Value;
            }

            // An absolute URI is written whole, as its scheme and text ("tel:+123").
            if (address.AddrSpecType == AddrSpecType.AbsoluteUri)
                return address.UriScheme + ":" + address.Address;

            string scheme = address.AddrSpecType == AddrSpecType.Sips ? "sips:" : "sip:";

            if (string.IsNullOrEmpty(address.UserName))
            {
                // The scheme is "sips" for Sips addresses and "sip" otherwise.
                if (!string.IsNullOrEmpty(parameters))
                    return scheme + address.Address + ";" + parameters;
                else
                    return scheme + address.Address;
            }

            if (!string.IsNullOrEmpty(parameters))
                return scheme + address.UserName + "@" + address.Address +  ";" + parameters;
            else
                return scheme + address.UserName + "@" + address.Address;
        }

        /// <summary>
        /// Returns the SIPAddress instance by the username and default addres.
        /// </summary>
        public static SIPAddress GetSIPAddress(string user, string defaultAddress)
        {
            string us = user;
            AddrSpecType type = AddrSpecType.Sip;

            // Without an @ the whole input is the user name, defaultAddress the host and the
            // scheme sip; with one, the part after the first @ replaces defaultAddress and any
            // later @ segments are dropped.
            string[] items = user.Split('@');
            if (items.Length > 1)
            {
                us = items[0];
                defaultAddress = items[1];

                // A scheme is recognised only before an @, e.g. sips:alice@host:5061 gives user
                // alice, type Sips, address host:5061, while sip:alice alone stays the user name
                // sip:alice.
                string[] res = us.Split(':');
                if (res.Length > 1)
                {
                    us = res[1];
                    string schema = res[0].ToLower();
                    if (schema.Equals("sip"))
                    {
                        type = AddrSpecType.Sip;
                    }
                    else if (schema.Equals("sips"))
                    {
                        type = AddrSpecType.Sips;
                    }
                    else
                    {
                        // For an absolute URI the constructor's SetHostPort overwrites the user
                        // name with the host part taken from the address.
                        type = AddrSpecType.AbsoluteUri;
                    }
                }
            }

            return new SIPAddress(type, null, us, defaultAddress);
        }
    }
}
