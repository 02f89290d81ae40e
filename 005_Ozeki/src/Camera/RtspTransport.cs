using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Camera
{
    /// <summary>
    /// The parameters of a transport in the Transport header (RFC 2326 12.39).
    /// </summary>
    public enum TransportParamType
    {
        /// <summary>A parameter RFC 2326 does not name; it keeps its own name.</summary>
        Unknown = 0,
        /// <summary>unicast</summary>
        Unicast,
        /// <summary>multicast</summary>
        Multicast,
        /// <summary>destination</summary>
        Destination,
        /// <summary>interleaved</summary>
        Interleaved,
        /// <summary>append</summary>
        Append,
        /// <summary>ttl</summary>
        Ttl,
        /// <summary>layers</summary>
        Layers,
        /// <summary>port</summary>
        Port,
        /// <summary>client_port</summary>
        ClientPort,
        /// <summary>server_port</summary>
        ServerPort,
        /// <summary>ssrc</summary>
        Ssrc,
        /// <summary>mode</summary>
        Mode
    }

    /// <summary>
    /// The names of the transport parameters.
    /// </summary>
    public static class TransportParamTypeEx
    {
        private static readonly Dictionary<TransportParamType, string> Names = new Dictionary<TransportParamType, string>
        {
            { TransportParamType.Unicast, "unicast" },
            { TransportParamType.Multicast, "multicast" },
            { TransportParamType.Destination, "destination" },
            { TransportParamType.Interleaved, "interleaved" },
            { TransportParamType.Append, "append" },
            { TransportParamType.Ttl, "ttl" },
            { TransportParamType.Layers, "layers" },
            { TransportParamType.Port, "port" },
            { TransportParamType.ClientPort, "client_port" },
            { TransportParamType.ServerPort, "server_port" },
            { TransportParamType.Ssrc, "ssrc" },
            { TransportParamType.Mode, "mode" },
        };

        /// <summary>
        /// The type of a parameter name, in any case; Unknown for other names.
        /// </summary>
        public static TransportParamType FromString(string name)
        {
            string trimmed = (name ?? string.Empty).Trim();
            foreach (KeyValuePair<TransportParamType, string> pair in Names)
            {
                if (string.Equals(pair.Value, trimmed, System.StringComparison.OrdinalIgnoreCase))
                    return pair.Key;
            }
            return TransportParamType.Unknown;
        }

        /// <summary>
        /// The name of the parameter as RTSP writes it, e.g. client_port; empty for Unknown.
        /// </summary>
        public static string ToRtspString(this TransportParamType type)
        {
            return Names.TryGetValue(type, out string name) ? name : string.Empty;
        }
    }

    /// <summary>
    /// One parameter of a transport, written as "name=value", or as the name or the value alone
    /// when the other is empty (e.g. "unicast").
    /// </summary>
    public abstract class TransportParam : IRtspString
    {
        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        public TransportParamType Type { get; private set; }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Creates a parameter of a known type.
        /// </summary>
        protected TransportParam(TransportParamType type)
        {
            Type = type;
            Name = type.ToRtspString();
        }

        /// <summary>
        /// Creates a parameter by name; a name RFC 2326 knows, in any case, is written as RFC 2326
        /// spells it.
        /// </summary>
        protected TransportParam(string name)
        {
            Type = TransportParamTypeEx.FromString(name);
            Name = Type == TransportParamType.Unknown ? name ?? string.Empty : Type.ToRtspString();
        }

        /// <summary>
        /// Gets the value of the parameter in string.
        /// </summary>
        protected abstract string GetValue();

        /// <summary>
        /// Returns the parameter as the Transport header writes it.
        /// </summary>
        public string ToRtspString()
        {
            string value = GetValue();
            if (string.IsNullOrEmpty(Name))
                return value ?? string.Empty;
            if (string.IsNullOrEmpty(value))
                return Name;
            return Name + "=" + value;
        }

        /// <summary>
        /// Returns the RTSP string of the parameter.
        /// </summary>
        public override string ToString()
        {
            return ToRtspString();
        }
    }

    /// <summary>
    /// The transport protocol that starts a transport, e.g. RTP/AVP or RTP/AVP/TCP.
    /// </summary>
    public class ProtocolTransportParam : TransportParam
    {
        /// <summary>
        /// Gets the protocol, profile and lower transport, e.g. RTP/AVP/TCP.
        /// </summary>
        public string Protocol { get; private set; }

        /// <summary>
        /// Creates the protocol part of a transport.
        /// </summary>
        public ProtocolTransportParam(string protocol)
            : base(string.Empty)
        {
            Protocol = protocol;
        }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        protected override string GetValue()
        {
            return Protocol;
        }
    }

    /// <summary>
    /// One transport of the Transport header: the protocol and its parameters, joined by
    /// semicolons.
    /// </summary>
    public class TransportSpec : IRtspString
    {
        private List<TransportParam> _params = new List<TransportParam>();

        /// <summary>
        /// Gets the protocol of the transport.
        /// </summary>
        public ProtocolTransportParam Protocol { get; private set; }

        /// <summary>
        /// Gets the parameters in their order.
        /// </summary>
        public IEnumerable<TransportParam> Params
        {
            get
            {
                lock (_params)
                {
                    return _params.ToList();
                }
            }
        }

        /// <summary>
        /// Creates a transport of the given protocol, with no parameter yet.
        /// </summary>
        public TransportSpec(ProtocolTransportParam protocol)
        {
            Protocol = protocol;
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        public void Add(TransportParam param)
        {
            lock (_params)
            {
                _params.Add(param);
            }
        }

        /// <summary>
        /// Returns the transport as the Transport header writes it, e.g.
        /// RTP/AVP;unicast;client_port=5000-5001.
        /// </summary>
        public string ToRtspString()
        {
            StringBuilder builder = new StringBuilder(Protocol.ToRtspString());
            foreach (TransportParam param in Params)
            {
                builder.Append(';').Append(param.ToRtspString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the RTSP string of the transport.
        /// </summary>
        public override string ToString()
        {
            return ToRtspString();
        }
    }

    /// <summary>
    /// Parses the Transport header: transports split by commas, each a protocol and parameters
    /// split by semicolons (a quoted value may hold either). A parameter that does not parse is
    /// left out; a header without a protocol gives no header.
    /// </summary>
    internal class TransportParser : RtspHeaderParser
    {
        protected override BaseRtspHeader Parse()
        {
            List<TransportSpec> specs = new List<TransportSpec>();
            TransportParamParser paramParser = new TransportParamParser();

            do
            {
                SkipSpaces();
                string protocol = PPart().Trim();
                if (protocol.Length == 0)
                    return null;

                TransportSpec spec = new TransportSpec(new ProtocolTransportParam(protocol));
                while (PChar(';'))
                {
                    TransportParam param = paramParser.Parse(PPart());
                    if (param != null)
                    {
                        spec.Add(param);
                    }
                }
                specs.Add(spec);
            } while (PChar(','));

            return new TransportHeader(specs);
        }

        /// <summary>
        /// Reads up to the next semicolon or comma that is not inside quotes.
        /// </summary>
        private string PPart()
        {
            string rest = Rest;
            bool quoted = false;
            int length = 0;
            for (; length < rest.Length; length++)
            {
                char c = rest[length];
                if (!quoted && (c == ';' || c == ','))
                    break;

                if (c == '"')
                    quoted = !quoted;
            }
            Idx += length;
            return rest.Substring(0, length);
        }
    }
}
