// Stands in for the host program's serial device framework: the serial device connection base
// (OzC_DeviceSerial) with its command queue, the polling base, their configs, and the serial device
// manager of one port, which creates the driver for each board that sends a welcome. Plain, but
// working: commands are stamped with the device ID and a transaction number, sent one at a time (the
// next waits for the command's answer, the driver's report that the device is ready, or a timeout),
// and each incoming line is parsed and handed to the driver whose ID it carries.

using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The base of a connection's settings.
    /// </summary>
    [DataContract(Name = "OzConf_C", Namespace = "Ozeki")]
    public partial class OzConf_C
    {
    }

    /// <summary>
    /// The base of a serial device's settings.
    /// </summary>
    [DataContract(Name = "OzConf_DeviceSerial", Namespace = "Ozeki")]
    public partial class OzConf_DeviceSerial : OzConf_C
    {
        /// <summary>
        /// Called when the settings were created or loaded.
        /// </summary>
        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Runs the settings' init as the host does after creating or loading them.
        /// </summary>
        public void HostInitLoadedOrCreated2(OzCreateAction createAction)
        {
            InitLoadedOrCreated2(createAction);
        }
    }

    /// <summary>
    /// The settings of a polling sensor: the poll and the reports it sends to the engine.
    /// </summary>
    [DataContract(Name = "OzConfigOfPollingDevice", Namespace = "Ozeki")]
    public partial class OzConfigOfPollingDevice : OzConf_DeviceSerial
    {
        /// <summary>True to read the sensor every <see cref="PollingInterval"/>.</summary>
        [DataMember]
        public bool EnablePolling { get; set; }

        /// <summary>The time between two reads.</summary>
        [DataMember]
        public TimeSpan PollingInterval { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>Report every reading.</summary>
        [DataMember]
        public bool MessageOnEveryPoll { get; set; }

        /// <summary>Report a reading that differs from the last report by the threshold.</summary>
        [DataMember]
        public bool MessageIfSignificantChange { get; set; }

        /// <summary>Report a reading that goes above the threshold.</summary>
        [DataMember]
        public bool MessageIfAbove { get; set; }

        /// <summary>Report a reading that goes below the threshold.</summary>
        [DataMember]
        public bool MessageIfBelow { get; set; }

        /// <summary>The change that counts as significant.</summary>
        [DataMember]
        public double SignificantChangeThreshold { get; set; }

        /// <summary>The upper threshold.</summary>
        [DataMember]
        public double AboveThreshold { get; set; }

        /// <summary>The lower threshold.</summary>
        [DataMember]
        public double BelowThreshold { get; set; }
    }

    /// <summary>
    /// The connection states a device reports (an int, as the callers compare it).
    /// </summary>
    public static partial class OzConnectionState
    {
        /// <summary>Not connected.</summary>
        public const int Disconnected = 0;

        /// <summary>Connected, no command waiting for its answer.</summary>
        public const int Idle = 1;

        /// <summary>Connected, a command waits for its answer.</summary>
        public const int Busy = 2;
    }

    /// <summary>
    /// The hardware layer's shared log source.
    /// </summary>
    public static partial class OzHW
    {
        /// <summary>The log source of the serial devices.</summary>
        public static OzLogSource LogSource { get; } = OzLogSource.Create("HW");
    }

    /// <summary>
    /// One entry of a device's detection log.
    /// </summary>
    public partial class OzDetectionLog
    {
        /// <summary>When it was logged.</summary>
        public DateTime Time { get; set; } = DateTime.Now;

        /// <summary>The text.</summary>
        public string Text { get; set; }

        /// <summary>Creates an empty entry.</summary>
        public OzDetectionLog()
        {
        }

        /// <summary>Creates an entry with that text.</summary>
        public OzDetectionLog(string text)
        {
            Text = text;
        }

        /// <summary>Time and text.</summary>
        public override string ToString()
        {
            return Time.ToString("HH:mm:ss") + " " + Text;
        }
    }

    /// <summary>
    /// The latest detection log entries of a device (the last 100).
    /// </summary>
    public partial class OzDetectionLogCache
    {
        private readonly List<OzDetectionLog> _entries = new List<OzDetectionLog>();

        /// <summary>The device the log belongs to.</summary>
        public object Owner { get; private set; }

        /// <summary>Creates the log of a device.</summary>
        public OzDetectionLogCache(object owner)
        {
            Owner = owner;
        }

        /// <summary>Adds an entry (the oldest goes beyond 100).</summary>
        public void Add(OzDetectionLog log)
        {
            lock (_entries)
            {
                _entries.Add(log);
                if (_entries.Count > 100)
                {
                    _entries.RemoveAt(0);
                }
            }
        }

        /// <summary>A copy of the entries, oldest first.</summary>
        public List<OzDetectionLog> Entries
        {
            get { lock (_entries) { return new List<OzDetectionLog>(_entries); } }
        }
    }

    /// <summary>
    /// A device that keeps a detection log.
    /// </summary>
    public partial interface IOzDetectionLogProvider_C
    {
        /// <summary>The device's detection log.</summary>
        OzDetectionLogCache DetectionLogCache { get; }
    }

    /// <summary>
    /// A device that has a help page.
    /// </summary>
    public partial interface IOzHelp
    {
        /// <summary>The help page.</summary>
        OzGPC GetHelpGPC();
    }

    /// <summary>
    /// A device that can raise alarms.
    /// </summary>
    public partial interface IOzAlarmSource
    {
    }

    /// <summary>
    /// A button-like input device.
    /// </summary>
    public partial interface IOzButtonController
    {
    }

    /// <summary>
    /// Arguments naming a device.
    /// </summary>
    public partial class DeviceEventArgs : EventArgs
    {
        /// <summary>The device.</summary>
        public OzC_DeviceSerial DeviceHandler { get; private set; }

        /// <summary>Creates the arguments.</summary>
        public DeviceEventArgs(OzC_DeviceSerial deviceHandler)
        {
            DeviceHandler = deviceHandler;
        }
    }

    /// <summary>
    /// A serial device connection: the driver of one device on a board. Commands go out through
    /// the port's command queue; lines from the device come in through <see cref="DoDataReceived"/>.
    /// </summary>
    [DataContract(Name = "OzC_DeviceSerial", Namespace = "Ozeki")]
    public partial class OzC_DeviceSerial : OzC, IOzDetectionLogProvider_C
    {
        private OzDetectionLogCache _detectionLogCache;

        /// <summary>The settings of the device.</summary>
        public OzConf_DeviceSerial Config { get; set; }

        /// <summary>The manager of the port the device is on.</summary>
        public OzSerialDeviceManager DeviceManager { get; internal set; }

        /// <summary>The device's position on its board (from the welcome).</summary>
        public int DevicePosition { get; set; }

        /// <summary>The device type the board announced in its welcome.</summary>
        public string DeviceType { get; set; }

        /// <summary>True (the default) to send the next command only after this one was answered.</summary>
        public bool SynchronizedTransmit { get; set; } = true;

        /// <summary>True (the default) to send the device's output to the message engine.</summary>
        public bool MessagingEnabled { get; set; } = true;

        /// <summary>The connection state (see <see cref="OzConnectionState"/>).</summary>
        public int ConnectionState { get; internal set; }

        /// <summary>The device's detection log.</summary>
        public OzDetectionLogCache DetectionLogCache
        {
            get { return _detectionLogCache ?? (_detectionLogCache = new OzDetectionLogCache(this)); }
        }

        /// <summary>Raised when a line from the device was handled.</summary>
        public event EventHandler<OzEventArgs<OzPDULineProtocol>> OnDataReceived;

        /// <summary>Raised when the driver reported the device ready.</summary>
        public event EventHandler OnDeviceReady;

        /// <summary>Creates the settings of a new device.</summary>
        protected virtual void CreateDefaultConfig()
        {
        }

        /// <summary>Creates the device's panel.</summary>
        protected virtual OzGPC_Device InitGUI()
        {
            return null;
        }

        /// <summary>Runs once after creation, before the settings are made.</summary>
        protected virtual void init()
        {
        }

        /// <summary>Runs once the device manager is known.</summary>
        public virtual void initWithDeviceManager()
        {
        }

        /// <summary>Runs after the device and its settings were created or loaded.</summary>
        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        /// <summary>Creates the device's powers (the one-time subscriptions).</summary>
        protected virtual void CreatePowers()
        {
            if (!PowerHost.HasPower<OzPowerSubscribers>())
            {
                PowerHost.CreatePower(typeof(OzPowerSubscribers));
            }
        }

        /// <summary>Runs when the device has connected (after its welcome).</summary>
        protected virtual void PerformConnect()
        {
        }

        /// <summary>Handles a line from the device; true when it was handled.</summary>
        protected virtual bool DoDataReceived(OzPDULineProtocol pdu)
        {
            return false;
        }

        /// <summary>Handles the device's welcome.</summary>
        public virtual bool OnWelcome(OzPDULineProtocol pdu)
        {
            OzLogger.Log(LogSource, LogLevel.Info, TypeWithName() + " welcomed: " + pdu);
            return true;
        }

        /// <summary>The help page.</summary>
        public virtual OzGPC GetHelpGPC()
        {
            return null;
        }

        /// <summary>The test panel.</summary>
        public virtual OzGPC GetTestGPC()
        {
            return InitGUI();
        }

        /// <summary>The help text of the chat commands.</summary>
        public virtual string GetHelpMsg()
        {
            return "Available commands:<BR>\r\n-----------------------------<BR>\r\n<B>help</B><BR>\r\n";
        }

        /// <summary>Answers "help" with the help text; anything else is left unhandled.</summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (string.Equals((task.ContentAsString ?? "").Trim(), "help", StringComparison.OrdinalIgnoreCase))
            {
                Out_ToEngine(GetHelpMsg());
                return OzProcResult.Processed;
            }
            return OzProcResult.DONT_KNOW;
        }

        /// <summary>Sends a text to the message engine (when messaging is enabled).</summary>
        public void Out_ToEngine(string text)
        {
            if (MessagingEnabled)
            {
                Msg.Out(new OzMessage { Text = text });
            }
        }

        /// <summary>The device's type and name, e.g. "Buzzer (MyBuzzer)".</summary>
        public string TypeWithName()
        {
            return OzA_NiceTypeName.Get(GetType()) + " (" + Name + ")";
        }

        /// <summary>Queues a command for the device.</summary>
        public void AppendToCommandQ(OzPDULineProtocol pdu)
        {
            DeviceManager?.Protocol.AddToCommandQ(this, pdu, false);
        }

        /// <summary>Queues a command, replacing this device's queued (unsent) command of the same name.</summary>
        public void AddToCommandQAsSingleton(OzPDULineProtocol pdu)
        {
            DeviceManager?.Protocol.AddToCommandQ(this, pdu, true);
        }

        /// <summary>Reports that the device answered: the next queued command may go.</summary>
        protected void CallOnDeviceReady()
        {
            DeviceManager?.Protocol.DeviceReady(this);
            OnDeviceReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Runs the settings and init of a new device.</summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            if (Config == null)
            {
                CreateDefaultConfig();
            }
            Config?.HostInitLoadedOrCreated2(createAction);
            PerformInitLoadedOrCreated3(createAction);
        }

        /// <summary>Unregisters the device from the message router.</summary>
        protected override void SafeDispose()
        {
            OzMessageRouter.Instance.Unregister(this);
            ConnectionState = OzConnectionState.Disconnected;
            base.SafeDispose();
        }

        internal void HostCreate(OzSerialDeviceManager manager)
        {
            DeviceManager = manager;
            if (LogSource == null)
            {
                LogSource = OzHW.LogSource;
            }
            init();
            HostInitLoadedOrCreated(OzCreateAction.OnCreate);
            CreatePowers();
            initWithDeviceManager();
        }

        internal void HostConnect()
        {
            ConnectionState = OzConnectionState.Idle;
            PerformConnect();
        }

        internal void HostDataReceived(OzPDULineProtocol pdu)
        {
            try
            {
                DoDataReceived(pdu);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(LogSource, ex, TypeWithName() + " failed on: " + pdu);
            }
            OnDataReceived?.Invoke(this, new OzEventArgs<OzPDULineProtocol>(pdu));
        }
    }

    /// <summary>
    /// A serial device that is read by polling ("getvalue"), with reports to the engine.
    /// </summary>
    [DataContract(Name = "OzDeviceSerialPolling", Namespace = "Ozeki")]
    public partial class OzDeviceSerialPolling : OzC_DeviceSerial
    {
        private Timer _pollTimer;
        private double _lastReported = double.NaN;

        /// <summary>Raised for every reading.</summary>
        public event EventHandler<OzSensorValueChangedArgs> OnValueChanged;

        private OzConfigOfPollingDevice PollingConfig => Config as OzConfigOfPollingDevice ?? new OzConfigOfPollingDevice();

        /// <summary>Asks the device for a reading.</summary>
        public virtual void RequestMeasurement()
        {
            AppendToCommandQ(OzPDULineProtocol.CreatePDU("getvalue"));
        }

        /// <summary>Handles the reading in a "getvalue_resp" (its "value").</summary>
        protected virtual void RequestMeasurement_Resp(OzPDULineProtocol pdu)
        {
            CallOnDeviceReady();
            if (pdu.Parameters.TryGetValue("value", out string text)
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                CallOnValueChanged(value, true);
            }
        }

        /// <summary>Starts polling when the settings enable it.</summary>
        public void StartMeasurement()
        {
            StopMeasurement();
            var c = PollingConfig;
            if (c.EnablePolling && c.PollingInterval > TimeSpan.Zero)
            {
                _pollTimer = new Timer(_ => RequestMeasurement(), null, c.PollingInterval, c.PollingInterval);
            }
        }

        /// <summary>Stops polling.</summary>
        public void StopMeasurement()
        {
            _pollTimer?.Dispose();
            _pollTimer = null;
        }

        /// <summary>Starts polling once connected.</summary>
        protected override void PerformConnect()
        {
            StartMeasurement();
        }

        /// <summary>Applies changed settings (restarts polling).</summary>
        protected virtual void ConfigUpdated(OzConf_C conf)
        {
            StopMeasurement();
            StartMeasurement();
        }

        /// <summary>Applies settings given as tags.</summary>
        protected virtual void Configure(Dictionary<string, string> tags)
        {
        }

        /// <summary>
        /// Raises <see cref="OnValueChanged"/>, answers a pending one-time "read", else reports the
        /// value when asked to.
        /// </summary>
        protected virtual void CallOnValueChanged(object value, bool reportAsMessage)
        {
            var args = value as OzSensorValueChangedArgs ?? new OzSensorValueChangedArgs(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            OnValueChanged.Raise(this, args, ex => OzLoggerAdvanced.LogException(LogSource, ex, "Error occured during OnValueChanged event"));
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (PowerHost.HasPower<OzPowerSubscribers>()
                && PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ReturnResponseToOneTimeRequest("read", text))
            {
                return;
            }
            if (MessagingEnabled && reportAsMessage)
            {
                CallMessageEvent_OnValueChange(value);
            }
        }

        /// <summary>Sends a reading to the engine.</summary>
        protected virtual void CallMessageEvent_OnValueChange(object value)
        {
            Out_ToEngine(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>Reports every reading when the settings ask so.</summary>
        protected bool messageOnEveryPoll(double value)
        {
            return PollingConfig.MessageOnEveryPoll && Report(value);
        }

        /// <summary>Reports a reading above the threshold when the last report was not above it.</summary>
        protected bool messageIfAbove(double value)
        {
            var c = PollingConfig;
            return c.MessageIfAbove && value > c.AboveThreshold && !(_lastReported > c.AboveThreshold) && Report(value);
        }

        /// <summary>Reports a reading below the threshold when the last report was not below it.</summary>
        protected bool messageIfBelow(double value)
        {
            var c = PollingConfig;
            return c.MessageIfBelow && value < c.BelowThreshold && !(_lastReported < c.BelowThreshold) && Report(value);
        }

        /// <summary>Reports a reading that differs from the last report by the threshold.</summary>
        protected bool messageIfSignificantChange(double value)
        {
            var c = PollingConfig;
            return c.MessageIfSignificantChange
                && (double.IsNaN(_lastReported) || Math.Abs(value - _lastReported) >= c.SignificantChangeThreshold)
                && Report(value);
        }

        private bool Report(double value)
        {
            _lastReported = value;
            Out_ToEngine(value.FromDoubleInvariant());
            return true;
        }

        /// <summary>Stops polling.</summary>
        protected override void SafeDispose()
        {
            StopMeasurement();
            base.SafeDispose();
        }
    }

    /// <summary>
    /// The command queue of one port: commands go out one at a time, stamped with the device's ID
    /// and the port's transaction number "t" (0-255, wrapping). A command of a synchronized device
    /// holds the queue until its answer comes, the device is reported ready or
    /// <see cref="ResponseTimeout"/> passes; an answer the host sends ("..._resp") holds nothing.
    /// </summary>
    public partial class OzSerialProtocol
    {
        private class Item
        {
            public OzC_DeviceSerial Device;
            public OzPDULineProtocol Pdu;
        }

        private readonly object _lock = new object();
        private readonly LinkedList<Item> _queue = new LinkedList<Item>();
        private readonly Action<string> _write;
        private readonly Timer _timer;
        private Item _outstanding;
        private OzC_DeviceSerial _lateAnswerOf;
        private byte _t;

        /// <summary>How long a command may wait for its answer (2 s by default).</summary>
        public TimeSpan ResponseTimeout { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>The device whose command went out last (id-less lines are its).</summary>
        public OzC_DeviceSerial CurrentDevice { get; private set; }

        /// <summary>Creates the queue of a port that writes lines with the given action.</summary>
        public OzSerialProtocol(Action<string> write)
        {
            _write = write;
            _timer = new Timer(_ => TimedOut());
        }

        /// <summary>Queues a command of a device (as a singleton: replacing its unsent one of the same name).</summary>
        public void AddToCommandQ(OzC_DeviceSerial device, OzPDULineProtocol pdu, bool singleton)
        {
            lock (_lock)
            {
                if (singleton)
                {
                    var node = _queue.First;
                    while (node != null)
                    {
                        var next = node.Next;
                        if (node.Value.Device == device && node.Value.Pdu.Command == pdu.Command)
                        {
                            _queue.Remove(node);
                        }
                        node = next;
                    }
                }
                _queue.AddLast(new Item { Device = device, Pdu = pdu });
                Pump();
            }
        }

        /// <summary>Sends a command at once, ahead of the queue and of a command waiting for its answer.</summary>
        public void AddToCommandQAsUrgent(OzPDULineProtocol pdu)
        {
            lock (_lock)
            {
                Send(new Item { Device = CurrentDevice, Pdu = pdu });
            }
        }

        /// <summary>The device answered: the next command may go.</summary>
        public void DeviceReady(OzC_DeviceSerial device)
        {
            lock (_lock)
            {
                if (_outstanding != null && _outstanding.Device == device && _lateAnswerOf != device)
                {
                    Release();
                    Pump();
                }
            }
        }

        /// <summary>
        /// Hands a line from a device to its driver. The line that answers the command waiting for
        /// its answer (its name plus "_resp", carrying the command's device ID and, when it carries
        /// "t", the command's transaction number) frees the port after the driver handled it, unless
        /// the driver reported the device ready already. While an answer carrying another command's
        /// "t" is handled, the device's ready report frees nothing.
        /// </summary>
        public void HandleLine(OzC_DeviceSerial device, OzPDULineProtocol pdu, Action handle)
        {
            Item answered;
            lock (_lock)
            {
                bool waiting = _outstanding != null && _outstanding.Device == device;
                bool otherT = waiting && pdu.Parameters.TryGetValue("t", out string t) && t != _outstanding.Pdu.Parameters["t"];
                answered = waiting && !otherT
                    && pdu.Parameters.TryGetValue("id", out string id) && id == device.ID
                    && pdu.Command == _outstanding.Pdu.Command + "_resp" ? _outstanding : null;
                _lateAnswerOf = otherT && pdu.Command.EndsWith("_resp", StringComparison.Ordinal) ? device : null;
            }
            handle();
            lock (_lock)
            {
                _lateAnswerOf = null;
                if (answered != null && _outstanding == answered)
                {
                    Release();
                    Pump();
                }
            }
        }

        private void TimedOut()
        {
            lock (_lock)
            {
                if (_outstanding != null)
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.Warning, "No answer to: " + _outstanding.Pdu);
                    Release();
                    Pump();
                }
            }
        }

        private void Release()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _outstanding.Device.ConnectionState = OzConnectionState.Idle;
            _outstanding = null;
        }

        private void Pump()
        {
            while (_outstanding == null && _queue.Count > 0)
            {
                var item = _queue.First.Value;
                _queue.RemoveFirst();
                Send(item);
                // An answer the host sends to a device's event ("..._resp") gets no answer itself.
                if (item.Device.SynchronizedTransmit && !item.Pdu.Command.EndsWith("_resp", StringComparison.Ordinal))
                {
                    _outstanding = item;
                    item.Device.ConnectionState = OzConnectionState.Busy;
                    _timer.Change(ResponseTimeout, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void Send(Item item)
        {
            if (item.Device != null)
            {
                item.Pdu.Parameters["id"] = item.Device.ID;
                CurrentDevice = item.Device;
            }
            item.Pdu.Parameters["t"] = (_t++).ToString();
            _write(item.Pdu.ToString());
        }
    }

    /// <summary>
    /// The serial device manager of one port: it reads the port's lines, creates the driver of each
    /// board device that sends a welcome (the registered type the welcome's "type" names) and hands
    /// every other line to the driver whose ID it carries.
    /// </summary>
    public partial class OzSerialDeviceManager : IDisposable
    {
        /// <summary>Driver types the manager creates itself (one per port); their classes are found by name.</summary>
        public static readonly string[] PortDeviceTypes = new string[] { "OzIDManager", "OzEEPROMController" };

        private readonly List<OzC_DeviceSerial> _devices = new List<OzC_DeviceSerial>();

        /// <summary>The port.</summary>
        public VirtualSerialPort Port { get; private set; }

        /// <summary>The port name, e.g. "VCOM1".</summary>
        public string PortName => Port.PortName;

        /// <summary>The port name as shown to users.</summary>
        public string PortNameNice => Port.PortName;

        /// <summary>The port's command queue.</summary>
        public OzSerialProtocol Protocol { get; private set; }

        /// <summary>Raised when a board device connected (not for the port's own devices).</summary>
        public event EventHandler<DeviceEventArgs> OnDeviceConnected;

        /// <summary>Raised when a driver was created for a welcome (every device).</summary>
        public event EventHandler<DeviceEventArgs> OnDeviceAdded;

        /// <summary>
        /// Opens the port and starts reading it (beforeOpen runs first, e.g. to subscribe to the events).
        /// </summary>
        public OzSerialDeviceManager(VirtualSerialPort port, Action<OzSerialDeviceManager> beforeOpen = null)
        {
            Port = port;
            Protocol = new OzSerialProtocol(port.WriteLine);
            beforeOpen?.Invoke(this);
            port.Open(LineReceived);
        }

        /// <summary>The drivers on this port.</summary>
        public List<OzC_DeviceSerial> Devices
        {
            get { lock (_devices) { return new List<OzC_DeviceSerial>(_devices); } }
        }

        /// <summary>
        /// The driver class for a welcome's type: a type registered with
        /// <c>OzTypeSelector_Reg&lt;OzC_DeviceSerial&gt;</c> whose class name, or the type its
        /// welcome documents (<see cref="OzA_DeviceParameter_Type"/>), is that name; else one of
        /// the port's own device types of that name; else null.
        /// </summary>
        public static Type FindDriverType(string welcomeType)
        {
            foreach (var t in OzTypeSelector_Reg<OzC_DeviceSerial>.GetRegisteredTypes())
            {
                var documented = t.GetMethod("OnWelcome")?.GetCustomAttribute<OzA_DeviceParameter_Type>()?.Value;
                if (t.Name == welcomeType || documented == welcomeType)
                {
                    return t;
                }
            }
            if (Array.IndexOf(PortDeviceTypes, welcomeType) >= 0)
            {
                return AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType("Ozeki." + welcomeType, false))
                    .FirstOrDefault(t => t != null && typeof(OzC_DeviceSerial).IsAssignableFrom(t));
            }
            return null;
        }

        private void LineReceived(string line)
        {
            var pdu = new OzPDULineProtocol();
            if (!pdu.Decode(line))
            {
                return;
            }
            pdu.Parameters.TryGetValue("id", out string id);
            OzC_DeviceSerial device = Devices.FirstOrDefault(d => d.ID == id);
            if (pdu.Command == "welcome")
            {
                Welcome(pdu, id, device);
                return;
            }
            device = device ?? (id == null ? Protocol.CurrentDevice : null);
            if (device == null)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Warning, PortName + ": no device for: " + line);
                return;
            }
            Protocol.HandleLine(device, pdu, () => device.HostDataReceived(pdu));
        }

        private void Welcome(OzPDULineProtocol pdu, string id, OzC_DeviceSerial device)
        {
            if (device == null)
            {
                pdu.Parameters.TryGetValue("type", out string typeName);
                Type type = FindDriverType(typeName) ?? FindDriverClass(typeName);
                if (type == null)
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.Warning, PortName + ": no driver for device type '" + typeName + "'");
                    return;
                }
                device = (OzC_DeviceSerial)Activator.CreateInstance(type);
                device.ID = id;
                device.DeviceType = typeName;
                device.Name = pdu.Parameters.TryGetValue("name", out string name) && name.Length > 0 ? name : typeName + "_" + id;
                int.TryParse(pdu.Parameters.TryGetValue("pos", out string pos) ? pos : "0", out int position);
                device.DevicePosition = position;
                device.HostCreate(this);
                lock (_devices)
                {
                    _devices.Add(device);
                }
                OzMessageRouter.Instance.Register(device);
                device.OnWelcome(pdu);
                device.HostConnect();
                OnDeviceAdded?.Invoke(this, new DeviceEventArgs(device));
                if (Array.IndexOf(PortDeviceTypes, type.Name) < 0)
                {
                    OnDeviceConnected?.Invoke(this, new DeviceEventArgs(device));
                }
            }
            else
            {
                device.OnWelcome(pdu);
                device.HostConnect();
            }
        }

        /// <summary>Disposes the drivers and closes the port.</summary>
        public void Dispose()
        {
            foreach (var d in Devices)
            {
                d.Dispose();
            }
            Port.Dispose();
        }
    }
}
