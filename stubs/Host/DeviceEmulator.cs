// Stands in for the host program's device emulation: an in-memory virtual serial port that joins
// device emulators (the board side) to a serial device manager (the host side), and the emulator base.
// Each side reads its lines on its own thread, as from a real port.

using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// An item identified by an ID.
    /// </summary>
    public partial interface OzIDItem
    {
        /// <summary>The ID of the item.</summary>
        string ID { get; }
    }

    /// <summary>
    /// Arguments of a connection change.
    /// </summary>
    public partial class OzConnEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An in-memory serial line. The host side (a device manager) reads what the emulators send and
    /// the emulators read what the host sends: a line goes to the emulator whose ID it carries, or
    /// to every emulator when none has that ID.
    /// </summary>
    public partial class VirtualSerialPort : IDisposable
    {
        private readonly List<DeviceEmulator> _emulators = new List<DeviceEmulator>();
        private readonly BlockingCollection<Action> _toDevice = new BlockingCollection<Action>();
        private readonly BlockingCollection<string> _toHost = new BlockingCollection<string>();
        private Action<string> _hostReader;
        private int _toHostPending;
        private int _pending;

        /// <summary>
        /// The name of the port, e.g. "VCOM1".
        /// </summary>
        public string PortName { get; private set; }

        /// <summary>
        /// True while a host side reads the port.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// The number of lines the board side sent that the host has not read yet.
        /// </summary>
        public int ToHostPending => Volatile.Read(ref _toHostPending);

        /// <summary>
        /// The number of lines sent either way that their reader has not handled yet (a line the
        /// handling of another sends is counted before that one is done: 0 means the line is quiet).
        /// </summary>
        public int Pending => Volatile.Read(ref _pending);

        /// <summary>
        /// Raised for each line the host sends (before the emulators get it).
        /// </summary>
        public event EventHandler<string> OnLineToDevice;

        /// <summary>
        /// Raised for each line the board side sends (before the host gets it).
        /// </summary>
        public event EventHandler<string> OnLineToHost;

        /// <summary>
        /// Creates a port and starts its two reader threads.
        /// </summary>
        public VirtualSerialPort(string portName)
        {
            PortName = portName;
            StartReader(() =>
            {
                foreach (var action in _toDevice.GetConsumingEnumerable())
                {
                    action();
                    Interlocked.Decrement(ref _pending);
                }
            });
            StartReader(() =>
            {
                foreach (var line in _toHost.GetConsumingEnumerable())
                {
                    _hostReader?.Invoke(line);
                    Interlocked.Decrement(ref _toHostPending);
                    Interlocked.Decrement(ref _pending);
                }
            });
        }

        private void StartReader(Action loop)
        {
            new Thread(() =>
            {
                try
                {
                    loop();
                }
                catch (ObjectDisposedException)
                {
                }
            }) { IsBackground = true, Name = "VirtualSerialPort " + PortName }.Start();
        }

        /// <summary>
        /// The emulators on the board side, in the order they were attached.
        /// </summary>
        public List<DeviceEmulator> Emulators
        {
            get { lock (_emulators) { return new List<DeviceEmulator>(_emulators); } }
        }

        /// <summary>
        /// Opens the host side: every line the board side sends goes to the reader, and every
        /// attached emulator is told that it is connected (it then sends its welcome).
        /// </summary>
        public void Open(Action<string> hostReader)
        {
            _hostReader = hostReader;
            IsOpen = true;
            foreach (var e in Emulators)
            {
                ToDevice(() => e.HostConnected(this));
            }
        }

        /// <summary>
        /// Puts an emulator on the board side. Without a position of its own it gets the next free
        /// one: the first emulator and the one after it both get 0 (the first is the board's own,
        /// e.g. its ID manager), later ones 1, 2, ...
        /// </summary>
        public void Attach(DeviceEmulator emulator)
        {
            lock (_emulators)
            {
                if (emulator.Position < 0)
                {
                    emulator.Position = Math.Max(0, _emulators.Count - 1);
                }
                _emulators.Add(emulator);
            }
            if (IsOpen)
            {
                ToDevice(() => emulator.HostConnected(this));
            }
        }

        /// <summary>
        /// Sends a line from the host to the board side.
        /// </summary>
        public void WriteLine(string line)
        {
            OnLineToDevice?.Invoke(this, line);
            ToDevice(() =>
            {
                var pdu = new OzPDULineProtocol();
                if (!pdu.Decode(line))
                {
                    return;
                }
                pdu.Parameters.TryGetValue("id", out string id);
                var all = Emulators;
                var targets = all.Where(e => e.ID == id).ToList();
                foreach (var e in targets.Count > 0 ? targets : all)
                {
                    e.Receive(line);
                }
            });
        }

        /// <summary>
        /// Sends a line from the board side to the host.
        /// </summary>
        public void SendToHost(string line)
        {
            OnLineToHost?.Invoke(this, line);
            Interlocked.Increment(ref _toHostPending);
            Interlocked.Increment(ref _pending);
            _toHost.Add(line);
        }

        private void ToDevice(Action action)
        {
            Interlocked.Increment(ref _pending);
            _toDevice.Add(action);
        }

        /// <summary>
        /// Closes the port and stops its readers.
        /// </summary>
        public void Dispose()
        {
            IsOpen = false;
            _toDevice.CompleteAdding();
            _toHost.CompleteAdding();
        }
    }

    /// <summary>
    /// The base of a device emulator: it plays a board on a virtual serial port. On connection it
    /// sends its welcome; each line it receives becomes a PDU for <see cref="OnPDUReceived"/>, with
    /// <see cref="Pdu"/> and <see cref="Resp"/> reset before.
    /// </summary>
    public abstract partial class DeviceEmulator : OzIDItem
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// The device ID (six random letters and digits unless set).
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The device ID.
        /// </summary>
        public string DeviceID => ID;

        /// <summary>
        /// The name the welcome announces; the emulated type name unless set.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The position the welcome announces (-1: the port assigns it on attach).
        /// </summary>
        public int Position { get; set; } = -1;

        /// <summary>
        /// The port this emulator is attached to.
        /// </summary>
        public VirtualSerialPort VirtualSerialPort { get; private set; }

        /// <summary>
        /// The request being answered (null before each received line).
        /// </summary>
        public OzPDULineProtocol Pdu { get; set; }

        /// <summary>
        /// The reply being built (null before each received line).
        /// </summary>
        public OzPDULineProtocol Resp { get; set; }

        /// <summary>
        /// Creates an emulator with a random ID.
        /// </summary>
        protected DeviceEmulator()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            lock (_random)
            {
                ID = new string(Enumerable.Range(0, 6).Select(_ => chars[_random.Next(chars.Length)]).ToArray());
            }
        }

        /// <summary>
        /// Answers one PDU from the host.
        /// </summary>
        public virtual void OnPDUReceived(OzPDULineProtocol pdu)
        {
        }

        /// <summary>
        /// The device type the welcome announces: the class name without "Emulator".
        /// </summary>
        protected virtual string getEmulatedDeviceName()
        {
            var n = GetType().Name;
            return n.EndsWith("Emulator") ? n.Substring(0, n.Length - "Emulator".Length) : n;
        }

        /// <summary>
        /// The host opened the port: sends the welcome.
        /// </summary>
        protected virtual void VirtualSerialPort_OnConnected(object sender, OzConnEventArgs e)
        {
            SendPDU(OzPDULineProtocol.CreatePDU("welcome",
                new KeyValuePair<string, string>("id", ID),
                new KeyValuePair<string, string>("type", getEmulatedDeviceName()),
                new KeyValuePair<string, string>("pos", Math.Max(0, Position).ToString()),
                new KeyValuePair<string, string>("name", Name ?? getEmulatedDeviceName()),
                new KeyValuePair<string, string>("t", "0")));
        }

        /// <summary>
        /// The port closed.
        /// </summary>
        protected virtual void VirtualSerialPort_OnDisconnected(object sender, OzConnEventArgs e)
        {
        }

        /// <summary>
        /// Copies a parameter of the request into the reply when both exist and the request has it.
        /// </summary>
        public void TryAddParameter(string key)
        {
            if (Pdu != null && Resp != null && Pdu.Parameters.TryGetValue(key, out string value))
            {
                Resp.Parameters[key] = value;
            }
        }

        /// <summary>
        /// Sends a PDU to the host.
        /// </summary>
        public void SendPDU(OzPDULineProtocol pdu)
        {
            VirtualSerialPort?.SendToHost(pdu.ToString());
        }

        /// <summary>
        /// Attaches the emulator to a port (it sends its welcome once the host has the port open).
        /// </summary>
        public void ConnectToVirtualSerialPort(VirtualSerialPort port)
        {
            VirtualSerialPort = port;
            port.Attach(this);
        }

        internal void HostConnected(VirtualSerialPort port)
        {
            VirtualSerialPort_OnConnected(port, new OzConnEventArgs());
        }

        internal void Receive(string line)
        {
            var pdu = new OzPDULineProtocol();
            if (!pdu.Decode(line))
            {
                return;
            }
            Pdu = null;
            Resp = null;
            try
            {
                OnPDUReceived(pdu);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(null, ex, GetType().Name + " failed on: " + line);
            }
        }
    }
}
