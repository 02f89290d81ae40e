namespace Ozeki.Network
{
    /// <summary>
    /// How the public address is found behind a NAT.
    /// </summary>
    public enum NatTraversalMethod
    {
        /// <summary>No NAT traversal.</summary>
        None,
        /// <summary>A public address set by hand.</summary>
        Manual,
        /// <summary>The public address asked from a STUN server.</summary>
        STUN,
    }

    /// <summary>
    /// The kind of NAT found.
    /// </summary>
    public enum NatType
    {
        /// <summary>Not known (yet).</summary>
        Unknown,
    }

    /// <summary>
    /// The NAT manager: what NAT detection found out about the network.
    /// </summary>
    public partial class NatManager
    {
        /// <summary>
        /// True when a port-restricted cone NAT was detected: a media channel then opens the
        /// binding by sending to its peer first.
        /// </summary>
        public static bool PortRestrictedConeNAT { get; set; }
    }

    /// <summary>
    /// The NAT settings.
    /// </summary>
    public interface INatConfiguration
    {
        /// <summary>The traversal method.</summary>
        NatTraversalMethod TraversalMethodType { get; }

        /// <summary>The server of the traversal method.</summary>
        NatRemoteServer StunServer { get; }

        /// <summary>Whether the presence of a NAT is detected automatically.</summary>
        bool AutoDetect { get; }

        /// <summary>The public address set by hand.</summary>
        string StaticPublicAddress { get; }

        /// <summary>True when a traversal method is set.</summary>
        bool UseNat { get; }
    }

    /// <summary>
    /// A server used for NAT traversal, given as "host:port".
    /// </summary>
    public class NatRemoteServer
    {
        /// <summary>The server address as given.</summary>
        public string Address { get; private set; }

        /// <summary>
        /// Creates the server entry.
        /// </summary>
        public NatRemoteServer(string address)
        {
            Address = address;
        }

        /// <summary>
        /// Equal when the addresses are the same text.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NatRemoteServer other && Address == other.Address;
        }

        /// <summary>
        /// The hash of the address.
        /// </summary>
        public override int GetHashCode()
        {
            return Address == null ? 0 : Address.GetHashCode();
        }
    }

    /// <summary>
    /// The HTTP methods of <see cref="HttpRequest"/>.
    /// </summary>
    public enum HttpMethodType
    {
        /// <summary>GET.</summary>
        GET,
        /// <summary>POST.</summary>
        POST,
    }

    /// <summary>
    /// The outcome of sending an HTTP request.
    /// </summary>
    public enum HttpSendStatus
    {
        /// <summary>A success response arrived.</summary>
        OK,
        /// <summary>The URI is not valid.</summary>
        InvalidURI,
        /// <summary>The server could not be reached.</summary>
        ConnectionFailure,
        /// <summary>The request is still pending.</summary>
        Pending,
        /// <summary>The server answered with an error status.</summary>
        ProtocolError,
        /// <summary>No response within the timeout.</summary>
        Timeout,
        /// <summary>Any other error.</summary>
        Error,
    }

    /// <summary>
    /// The content types of <see cref="HttpRequest"/>.
    /// </summary>
    public enum ContentTypes
    {
        /// <summary>application/xml</summary>
        XML,
        /// <summary>application/x-www-form-urlencoded</summary>
        WWWFormUrlencoded,
        /// <summary>text/plain</summary>
        Plain,
    }
}
