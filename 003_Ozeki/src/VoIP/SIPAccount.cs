/*
 * Holds the credentials and server address for one SIP line, serialized as a data contract and
 * described to an edit form through attributes. The private nine-argument constructor does all the
 * checking for the public overloads: it rejects an empty host, takes a port out of the host text,
 * brackets a bare IPv6 host, checks the port range and checks the proxy format. PortSet records
 * whether the port came from the caller or from the host text rather than from a default, and the
 * request-line helpers use it to decide between the stored port and the transport's default.
 * Equality and hashing use the identity and credential fields.
 */
using Ozeki.Common;                  
using Ozeki.Network;                
using Ozeki.OzA;                    
using System;                       
using System.Net.Sockets;           
using System.Text.RegularExpressions; 
using System.Runtime.Serialization;


namespace Ozeki.VoIP;

/// <summary>
/// This class contains parameters for SIP registration.
/// </summary>    
[DataContract(Name = "SIPAccount", Namespace = "Ozeki.VoIP")]
public class SIPAccount
{
    internal static Regex
    ValidIpAddressRegex = new(
        "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");

    /// <summary>
    /// Matches names made of letter, digit, underscore and hyphen labels with at least one dot,
    /// optionally followed by a colon with a port and a slash, e.g. proxy.example.org:5070; it is
    /// anchored only at the start, so text after a match is accepted.
    /// </summary>
    internal static Regex
    ValidHostnameRegex = new(
        "^([a-zA-Z0-9_-]*(?:\\.[a-zA-Z0-9_-]*)+):?([0-9]+)?/?");

    /// <summary>
    /// Indicates that registration is required, or not. 
    /// </summary>        
    [DataMember]
    [OzA_Form("RegistrationRequired", Type=typeof(OzGPC_CheckBox), 
        Label="", LabelPosition=LabelPosition.After, 
        After="Registration required",
        Description="Please provide the VoIP/SIP user account details. This information is used to register your VoIP phone line "+
                "into a VoIP service provided by a VoIP PBX or VoIP service provider",
        Popup="For VoIP providers and PBX systems this should be checked in most cases.")]
    public bool RegistrationRequired
    {
        get; set;
    }

    /// <summary>
    /// Name of the caller, who is calling. 
    /// </summary>   
    [DataMember]
    [OzA_Form("DisplayName", Type = typeof(OzGPC_TextBox),Label = "Display name",
        InitParameters=new object[]{ "", "", "1327"},
        Popup="This is the phone number that will be displayed on the phone you call as the caller ID.")]
    public string DisplayName
    {
        get; set;
    }


    /// <summary>
    /// VoIP line user name. 
    /// </summary>      
    [DataMember]
    [OzA_Form("UserName", Type = typeof(OzGPC_TextBox), Label = "Username",
        InitParameters = new object[] { "", "", "1327" },
        Popup= "This is the username used to login to the VoIP PBX or the system of the Voip provier.")]
    public string UserName
    {
        get; set;
    }


    /// <summary>
    /// Register name is used to register and authenticate. 
    /// </summary>
    [DataMember]
    [OzA_Form("RegisterName", Type = typeof(OzGPC_TextBox), Label = "Register name",
        InitParameters = new object[] { "", "", "1327" },
        Popup="Usually this is the same as the user name, but some VoIP PBX systems require you a different registration name.")]
    public string RegisterName
    {
        get; set;
    }

    /// <summary>
    /// Password used to register and authenticate. 
    /// </summary>   
    [DataMember]
    [OzA_Form("RegisterPassword", 
        Type = typeof(OzGPC_PasswordBoxSimple), 
        Label = "Password",
        InitParameters = new object[] { "****" },
        Popup="This is the password used along with the register name to login to register/login to the VoIP PBX or the system of the Voip provier.")]
    public string RegisterPassword
    {
        get; set;
    }

    /// <summary>
    /// Hostname or domain name of the SIP server or outbound proxy or Registrar where the outgoing messages will be sent. 
    /// </summary>
    [DataMember]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    [OzA_Form("DomainServerHost", 
           Type = typeof(OzGPC_TextBox), 
           Label = "Domain",
           InitParameters = new object[] { "", "", "pbx.company.com" },
           Popup="Specify the IP address or hostname of the VoIP PBX or the system of the VoIP provider. For IPv6 addresses, use bracket notation [IPv6-address] (e.g. [2001:db8::10]).")]
    public string DomainServerHost
    {
        // The public setter bypasses the checks in the parameterized constructor, so a host
        // assigned here is neither split nor bracketed.
        get; set;
    }

    /// <summary>
    /// VoIP port where the VoIP Pbx or VoIP provider expects calls to come in.
    /// </summary>
    [DataMember]
    [OzA_Validator(typeof(OzValidator_Port))]
    [OzA_Form("DomainServerPort",
              Type = typeof(OzGPC_PortEditor),
              Label= "Port",
              CSSStyle="width: 200px;",
              Popup="Specify the SIP port number the VoIP PBX/VoIP service provider uses. In most cases this is 5060")]
    public int DomainServerPort
    {
        get; set;
    }

    /// <summary>
    /// If there is a VoIP proxy between the VoIP provider and this software, this is the address of this proxy. 
    /// </summary>
    [DataMember]
    [OzA_Form("OutboundProxy", Type = typeof(OzGPC_TextBox), Label = "Proxy",
       InitParameters = new object[] { "", "", "leave empty if unsure"},
       Popup="Usually you should leave this blank. It can be used if you connect throught a VoIP proxy to the VoIP PBX or VoIP service provider")]
    public string OutboundProxy
    {
        get; set;
    }

    /// <summary>
    /// PortSet specifies whether the value of the Server Port was explicitly provided by the user, 
    /// or it's just the default port. 
    /// </summary>     
    internal bool PortSet
    {
        // The setter is private, so only the constructors decide it.
        get; private set;
    }

    /// <summary>
    /// Initializes a new instance of the SIPAccount class. 
    /// </summary>
    public SIPAccount()
    {
        // These defaults use empty strings instead of null, so Equals and GetHashCode can call
        // methods on every field they compare.
        RegistrationRequired = true;
        DisplayName = string.Empty;
        UserName = string.Empty;
        RegisterName = string.Empty;
        RegisterPassword = string.Empty;
        DomainServerHost = string.Empty;
        DomainServerPort = 5060;
        OutboundProxy = string.Empty;
        // PortSet is true here even though 5060 is a default, so the request-line helpers treat
        // this port as explicit.
        PortSet = true;
    }

    /// <summary>
    /// Returns a string that concatenates DomainServerHost and DomainServerPort seperated by a collon.
    /// </summary>
    public override string ToString()
    {
        // Example: host [2001:db8::10] with port 5060 gives [2001:db8::10]:5060; the port is
        // always appended, whatever PortSet says.
        return DomainServerHost + ":" + DomainServerPort.ToString();
    }

    /// <summary>
    /// Uses port 5060 with PortSet false, so the port counts as a default unless the domain text
    /// carries its own.
    /// </summary>
    public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domain, string outboundProxy)
        : this(registrationRequired, displayName, userName, registerName, registerPassword, domain, 5060, outboundProxy, false)
    {

    }

    /// <summary>
    /// An explicit port sets PortSet, and no proxy is used.
    /// </summary>
    public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domainHost, int domainPort)
        : this(registrationRequired, displayName, userName, registerName, registerPassword, domainHost, domainPort, string.Empty, true)
	{

	}

    /// <summary>
    /// Same default-port handling as the proxy overload, but with no proxy.
    /// </summary>
    public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domain)
        : this(registrationRequired, displayName, userName, registerName, registerPassword, domain, 5060, string.Empty, false)
	{

    }

    /// <summary>
    /// Explicit port and proxy; PortSet is true.
    /// </summary>
    public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domainServerHost, int domainServerPort, string proxy)
        : this(registrationRequired, displayName, userName, registerName, registerPassword, domainServerHost, domainServerPort, proxy, true)
    {

    }
    
    private SIPAccount(bool registrationRequired, string displayName, string userName, string registerName, string registerPassword, string domainServerHost, int domainServerPort, string proxy, bool portSet)
    {
        RegistrationRequired = registrationRequired;
        DisplayName = displayName;
        UserName = userName;
        RegisterName = registerName;
        RegisterPassword = registerPassword;
        PortSet = portSet;
        // A null or empty host throws before the port and proxy are looked at.
        if (string.IsNullOrEmpty(domainServerHost))
            throw new VoIPException(ErrorCode.SipProvider, "Invalid domainServerHost value.");
        // Item1 is the host part and Item2 the port found in the text; an Item2 of 0 is treated
        // below as no port given.
        var tuple = IPHelper.SplitAddress(domainServerHost);
        string validDomainServerHost = tuple.Item1;
        // A host that still contains a colon after the split is taken as IPv6 and wrapped, e.g.
        // 2001:db8::10 becomes [2001:db8::10]; a host that is already bracketed is left as is.
        if (validDomainServerHost.Contains(":") && !validDomainServerHost.StartsWith("["))
        {
            validDomainServerHost = "[" + validDomainServerHost + "]"; 
        }
        this.DomainServerHost = validDomainServerHost;
        
        int validDomainServerPort = domainServerPort;
        // A port in the host text wins over the domainServerPort argument and forces PortSet to
        // true.
        if (tuple.Item2 != 0)
        {
            validDomainServerPort = tuple.Item2;
            PortSet = true; // A port was given in the server host so we know we got one
        }

        // The bounds are inclusive, so 0 and 65535 pass; the check applies to the final port,
        // wherever it came from.
        if (validDomainServerPort < 0 || validDomainServerPort > 65535)
            throw new VoIPException(ErrorCode.General, "The value of the domainServerPort has to be between 0 and 65535.");
        
        this.DomainServerPort = validDomainServerPort;

        // A null or empty proxy is accepted and means none; any other value must match the
        // hostname or IPv4 pattern, so a single-label name such as localhost or an IPv6 literal
        // throws.
        if (!string.IsNullOrEmpty(proxy) && !ValidHostnameRegex.IsMatch(proxy) && !ValidIpAddressRegex.IsMatch(proxy))
            throw new VoIPException(ErrorCode.SipOutboundProxy, "Invalid outbound proxy value.");
        this.OutboundProxy = proxy;
    }

    /// <summary>
    /// Compares display name, host, port, register name, password, registration flag and user name;
    /// OutboundProxy is not part of equality, so accounts that differ only in their proxy are
    /// equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == this)
            return true;
        if (obj == null)
            return false;
        if (!(obj is SIPAccount other))
            return false;
        return DisplayName.Equals(other.DisplayName) &&
            DomainServerHost.Equals(other.DomainServerHost) &&
            DomainServerPort.Equals(other.DomainServerPort) &&
            RegisterName.Equals(other.RegisterName) &&
            RegisterPassword.Equals(other.RegisterPassword) &&
            RegistrationRequired.Equals(other.RegistrationRequired) &&
            UserName.Equals(other.UserName);
    }

    /// <summary>
    /// Sums the hash codes of the same fields that Equals compares, so equal accounts get equal
    /// hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return DisplayName.GetHashCode() +
               DomainServerHost.GetHashCode() +
               DomainServerPort.GetHashCode() +
               RegisterName.GetHashCode() +
               RegisterPassword.GetHashCode() +
               RegistrationRequired.GetHashCode() +
               UserName.GetHashCode();
    }


}
