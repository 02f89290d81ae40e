// Stands in for the host program's serial line protocol: one PDU is one text line shaped like a URL
// query, "c=<command>&<key>=<value>&...&id=<device id>&t=<transaction number>". Values are not escaped.

using System.Text;

namespace Ozeki
{
    /// <summary>
    /// One protocol data unit of the serial line protocol: a command and its parameters.
    /// </summary>
    public partial class OzPDULineProtocol
    {
        /// <summary>
        /// The command (the "c" field).
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// The other fields in line order; "id" and "t" are kept here too.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The message delivery this command was queued for, if any.
        /// </summary>
        public OzMessageDeliveryTask Task { get; set; }

        /// <summary>
        /// Creates a PDU with a command and no parameters.
        /// </summary>
        public static OzPDULineProtocol CreatePDU(string command)
        {
            return new OzPDULineProtocol { Command = command };
        }

        /// <summary>
        /// Creates a PDU with a command and a copy of the parameters.
        /// </summary>
        public static OzPDULineProtocol CreatePDU(string command, Dictionary<string, string> parameters)
        {
            return new OzPDULineProtocol { Command = command, Parameters = new Dictionary<string, string>(parameters) };
        }

        /// <summary>
        /// Creates a PDU with a command and the parameters in the given order.
        /// </summary>
        public static OzPDULineProtocol CreatePDU(string command, params KeyValuePair<string, string>[] parameters)
        {
            var pdu = CreatePDU(command);
            foreach (var p in parameters)
            {
                pdu.Parameters[p.Key] = p.Value;
            }
            return pdu;
        }

        /// <summary>
        /// Reads a line into this PDU: the first "c" field becomes the command, every other
        /// "key=value" field a parameter (so a later "c", e.g. the motor axis c, is a parameter; a later
        /// field of the same key wins; a field without '=' gets an empty value). Returns false when
        /// the line has no command.
        /// </summary>
        public bool Decode(string line)
        {
            Command = null;
            Parameters = new Dictionary<string, string>();
            foreach (var field in (line ?? "").Trim().Split('&'))
            {
                if (field.Length == 0)
                {
                    continue;
                }
                int eq = field.IndexOf('=');
                string key = eq < 0 ? field : field.Substring(0, eq);
                string value = eq < 0 ? "" : field.Substring(eq + 1);
                if (key == "c" && Command == null)
                {
                    Command = value;
                }
                else
                {
                    Parameters[key] = value;
                }
            }
            return !string.IsNullOrEmpty(Command);
        }

        /// <summary>
        /// Reads a boolean parameter: "1"/"true" is true, "0"/"false" is false; a missing or other
        /// value gives the default.
        /// </summary>
        public bool TryParseBool(string key, bool defaultValue)
        {
            if (!Parameters.TryGetValue(key, out string v))
            {
                return defaultValue;
            }
            v = v.Trim().ToLowerInvariant();
            if (v == "1" || v == "true")
            {
                return true;
            }
            if (v == "0" || v == "false")
            {
                return false;
            }
            return defaultValue;
        }

        /// <summary>
        /// The PDU as one line (without line ending): "c=command&key=value...".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("c=").Append(Command);
            foreach (var p in Parameters)
            {
                sb.Append('&').Append(p.Key).Append('=').Append(p.Value);
            }
            return sb.ToString();
        }
    }
}
