// Stands in for the host program's connections and message router. Plain, but working: a message a
// connection sends out is reported to the host's start (OnMessageOut) and, when it names a target
// connection that is registered with the router, delivered to that connection's In method; the result
// is reported too (OnMessageDelivered). The host's routing table is not built here: a message without
// a target connection is reported and stays queued in the sender's message queue.

using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A message passed between connections.
    /// </summary>
    public partial class OzMessage
    {
        /// <summary>The ID of the message.</summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>The connection that sent the message.</summary>
        [OzA_List("From connection")]
        public string FromConnection { get; set; }

        /// <summary>The connection the message goes to.</summary>
        [OzA_List("To connection")]
        public string ToConnection { get; set; }

        /// <summary>The sender's address (phone number, e-mail, ...).</summary>
        public string FromAddress { get; set; }

        /// <summary>The recipient's address (phone number, e-mail, ...).</summary>
        [OzA_List("To address")]
        public string ToAddress { get; set; }

        /// <summary>The text of the message.</summary>
        [OzA_List("Text")]
        public string Text { get; set; }

        /// <summary>True for the host's own (system) messages.</summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// True for the host's own (system) messages.
        /// </summary>
        public bool IsSystemMessage()
        {
            return IsSystem;
        }

        /// <summary>
        /// The message in one line: sender, target, address and text.
        /// </summary>
        public override string ToString()
        {
            string to = ToConnection ?? "";
            if (!string.IsNullOrEmpty(ToAddress))
            {
                to += " (" + ToAddress + ")";
            }
            return (FromConnection ?? "") + " -> " + to + ": " + Text;
        }
    }

    /// <summary>
    /// One delivery of a message to a connection.
    /// </summary>
    public partial class OzMessageDeliveryTask
    {
        /// <summary>The message.</summary>
        public OzMessage Message { get; private set; }

        /// <summary>The connection the message is delivered to.</summary>
        public OzC Target { get; internal set; }

        /// <summary>What the target's In method returned.</summary>
        public OzProcResult Result { get; internal set; }

        /// <summary>The text of the message.</summary>
        public string ContentAsString => Message?.Text;

        /// <summary>
        /// Creates a delivery of the message.
        /// </summary>
        public OzMessageDeliveryTask(OzMessage message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// The messaging side of a connection (<c>connection.Msg</c>).
    /// </summary>
    public partial class OzConnectionMsg
    {
        private readonly OzC _owner;

        /// <summary>
        /// Creates the messaging side of the connection.
        /// </summary>
        public OzConnectionMsg(OzC owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Sends a message out of the connection to the router. An empty sender becomes this connection.
        /// </summary>
        public void Out(OzMessage message)
        {
            if (message == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(message.FromConnection))
            {
                message.FromConnection = _owner.ID;
            }
            OzMessageRouter.Instance.Route(_owner, message);
        }
    }

    /// <summary>
    /// A connection of the host: it has an ID and a name, sends messages with <c>Msg.Out</c> and
    /// takes messages in <see cref="In"/>.
    /// </summary>
    [DataContract(Name = "OzC", Namespace = "Ozeki")]
    public partial class OzC : OzManagedItemWithName
    {
        private OzConnectionMsg _msg;

        /// <summary>
        /// The messaging side of the connection.
        /// </summary>
        public OzConnectionMsg Msg
        {
            get
            {
                if (_msg == null)
                {
                    _msg = new OzConnectionMsg(this);
                }
                return _msg;
            }
        }

        private OzMessageQueue _queue;

        /// <summary>
        /// The connection's message queue: the messages it sent that no connection took yet.
        /// </summary>
        public OzMessageQueue Queue
        {
            get
            {
                if (_queue == null)
                {
                    _queue = new OzMessageQueue(Name + " outbox");
                }
                return _queue;
            }
        }

        private OzPowerHost _powerHost;

        /// <summary>
        /// The powers of the connection.
        /// </summary>
        public OzPowerHost PowerHost
        {
            get
            {
                if (_powerHost == null)
                {
                    _powerHost = new OzPowerHost(this);
                }
                return _powerHost;
            }
        }

        /// <summary>
        /// The log source of the connection.
        /// </summary>
        public OzLogSource LogSource
        {
            get { return M.LogSource; }
            set { M.LogSource = value; }
        }

        /// <summary>
        /// Takes a message routed to this connection. The base knows nothing of it.
        /// </summary>
        public virtual OzProcResult In(OzMessageDeliveryTask task)
        {
            return OzProcResult.DONT_KNOW;
        }
    }

    /// <summary>
    /// The host's message router: delivers messages to the connection they name and reports them.
    /// </summary>
    public partial class OzMessageRouter
    {
        private readonly object _lock = new object();
        private readonly List<OzC> _connections = new List<OzC>();

        /// <summary>The router of the host.</summary>
        public static OzMessageRouter Instance { get; } = new OzMessageRouter();

        /// <summary>Raised for every message a connection sends out.</summary>
        public event EventHandler<OzEventArgs<OzMessage>> OnMessageOut;

        /// <summary>Raised after a message was delivered to a connection (the task holds the result).</summary>
        public event EventHandler<OzEventArgs<OzMessageDeliveryTask>> OnMessageDelivered;

        /// <summary>
        /// Makes a connection reachable by its ID or name.
        /// </summary>
        public void Register(OzC connection)
        {
            lock (_lock)
            {
                if (connection != null && !_connections.Contains(connection))
                {
                    _connections.Add(connection);
                }
            }
        }

        /// <summary>
        /// Makes a connection unreachable.
        /// </summary>
        public void Unregister(OzC connection)
        {
            lock (_lock)
            {
                _connections.Remove(connection);
            }
        }

        /// <summary>
        /// The registered connection with that ID, else with that name (case-insensitive), else null.
        /// </summary>
        public OzC Find(string idOrName)
        {
            if (string.IsNullOrEmpty(idOrName))
            {
                return null;
            }
            lock (_lock)
            {
                return _connections.FirstOrDefault(c => c.ID == idOrName)
                    ?? _connections.FirstOrDefault(c => string.Equals(c.Name, idOrName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The registered connection whose ID or name (a name case-insensitive) is the longest start
        /// of the line followed by a space or the end (names may hold spaces: "SMS Gateway hello");
        /// rest is the text after it. Null (rest: the line) when none is.
        /// </summary>
        public OzC FindAtStart(string line, out string rest)
        {
            line = line ?? "";
            OzC found = null;
            int length = 0;
            lock (_lock)
            {
                foreach (bool byName in new[] { false, true })
                {
                    foreach (OzC c in _connections)
                    {
                        string key = byName ? c.Name : c.ID;
                        if (!string.IsNullOrEmpty(key) && key.Length > length && line.StartsWith(key, byName ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)
                            && (line.Length == key.Length || line[key.Length] == ' '))
                        {
                            found = c;
                            length = key.Length;
                        }
                    }
                }
            }
            rest = line.Substring(length).Trim();
            return found;
        }

        /// <summary>
        /// Reports a message a connection sent and delivers it to the connection it names, if that
        /// connection is registered.
        /// </summary>
        public void Route(OzC sender, OzMessage message)
        {
            OnMessageOut?.Invoke(sender, new OzEventArgs<OzMessage>(message));
            OzC target = Find(message.ToConnection);
            if (target != null)
            {
                Deliver(target, message);
            }
            else
            {
                sender?.Queue.Add(message);
            }
        }

        /// <summary>
        /// Delivers a message to a connection and returns what its In method returned; an exception
        /// the connection throws is logged to its log source and the result is Error.
        /// </summary>
        public OzProcResult Deliver(OzC target, OzMessage message)
        {
            OzMessageDeliveryTask task = new OzMessageDeliveryTask(message) { Target = target };
            try
            {
                task.Result = target.In(task);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(target.LogSource, ex, target.Name + " failed on: " + message.Text);
                task.Result = OzProcResult.Error;
            }
            OnMessageDelivered?.Invoke(this, new OzEventArgs<OzMessageDeliveryTask>(task));
            return task.Result;
        }
    }
}
