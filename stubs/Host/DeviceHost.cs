// Stands in for the host program's device attachment (what its serial port list and device test
// panels do): it puts an emulated board, or a bare virtual board whose lines the user types, on a new
// virtual serial port with a device manager, and takes the host start's device lines (and prints the
// devices' log lines to its output).

using System.Globalization;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// Attaches boards to virtual serial ports and handles the host start's device lines.
    /// </summary>
    public static partial class OzDeviceHost
    {
        private static readonly List<OzSerialDeviceManager> _managers = new List<OzSerialDeviceManager>();
        private static int _portCount;
        private static LogPrinter _logPrinter;

        /// <summary>The device managers of the attached boards.</summary>
        public static List<OzSerialDeviceManager> Managers
        {
            get { lock (_managers) { return new List<OzSerialDeviceManager>(_managers); } }
        }

        /// <summary>
        /// Puts the emulator on a new virtual port and opens the port with a device manager: the
        /// emulator sends its welcome and the manager creates the driver its type names.
        /// </summary>
        public static OzSerialDeviceManager AttachEmulator(DeviceEmulator emulator, TextWriter trace = null)
        {
            var port = NewPort(trace);
            emulator?.ConnectToVirtualSerialPort(port);
            return Open(port, trace);
        }

        /// <summary>
        /// Creates the emulator of that class name (with the name given, if any) and attaches it;
        /// null when no emulator class has that name. A port name ("VCOM1") attaches it to the board
        /// already on that port instead (to its ID manager emulator, when it is one).
        /// </summary>
        public static OzSerialDeviceManager AttachEmulator(string className, string name, string portName, TextWriter trace = null)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == className && typeof(DeviceEmulator).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                return null;
            }
            var emulator = (DeviceEmulator)Activator.CreateInstance(type);
            if (name != null)
            {
                emulator.Name = name;
            }
            var manager = Managers.FirstOrDefault(m => string.Equals(m.PortName, portName, StringComparison.OrdinalIgnoreCase));
            if (manager == null)
            {
                return AttachEmulator(emulator, trace);
            }
            var board = manager.Port.Emulators.FirstOrDefault();
            var connect = board?.GetType().GetMethod("ConnectToIDManager");
            if (connect != null)
            {
                connect.Invoke(board, new object[] { emulator });
            }
            else
            {
                emulator.ConnectToVirtualSerialPort(manager.Port);
            }
            return manager;
        }

        /// <summary>
        /// A bare virtual board: a port with no emulator, whose board-side lines are sent with
        /// <see cref="VirtualSerialPort.SendToHost"/>.
        /// </summary>
        public static OzSerialDeviceManager AttachBareBoard(TextWriter trace = null)
        {
            return Open(NewPort(trace), trace);
        }

        private static VirtualSerialPort NewPort(TextWriter trace)
        {
            var port = new VirtualSerialPort("VCOM" + Interlocked.Increment(ref _portCount));
            if (trace != null)
            {
                port.OnLineToDevice += (s, line) => trace.WriteLine(port.PortName + " > " + line);
                port.OnLineToHost += (s, line) => trace.WriteLine(port.PortName + " < " + line);
            }
            return port;
        }

        private static OzSerialDeviceManager Open(VirtualSerialPort port, TextWriter trace)
        {
            var manager = new OzSerialDeviceManager(port, m =>
            {
                if (trace != null)
                {
                    m.OnDeviceAdded += (s, e) => trace.WriteLine(port.PortName + ": device '" + e.DeviceHandler.Name + "' (" + e.DeviceHandler.GetType().Name + ", ID " + e.DeviceHandler.ID + ")");
                }
            });
            lock (_managers)
            {
                _managers.Add(manager);
            }
            return manager;
        }

        /// <summary>
        /// Takes a device line of the host start and returns true when it was one:
        /// "attach &lt;EmulatorClass&gt; [name] [port]", "board" (a bare board),
        /// "&lt;port&gt; &lt;line&gt;" (a line the bare board sends) and
        /// "&lt;device&gt; .&lt;Method&gt; [args]" (calls a driver method, as its test panel does).
        /// </summary>
        public static bool HandleLine(string line, TextWriter output)
        {
            var words = (line ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return false;
            }
            if ((words[0] == "attach" && words.Length > 1) || words[0] == "board")
            {
                // The devices' log lines (warnings, what a driver only logs) are printed too.
                if (Interlocked.CompareExchange(ref _logPrinter, new LogPrinter(output), null) == null)
                {
                    OzHW.LogSource.AddConsumer(_logPrinter);
                }
            }
            if (words[0] == "attach" && words.Length > 1)
            {
                int before = Managers.FirstOrDefault(x => string.Equals(x.PortName, words.Length > 3 ? words[3] : null, StringComparison.OrdinalIgnoreCase))?.Devices.Count ?? 0;
                var m = AttachEmulator(words[1], words.Length > 2 ? words[2] : null, words.Length > 3 ? words[3] : null, output);
                // Waits (briefly) for the welcome's driver and until the board's pending lines are
                // handled, so a line typed right after finds the device as they left it.
                SpinWait.SpinUntil(() => m == null || (m.Devices.Count > before && m.Port.Pending == 0), 2000);
                output.WriteLine(m == null ? "No emulator class named '" + words[1] + "'" : words[1] + " attached on " + m.PortName);
                return true;
            }
            if (words[0] == "board")
            {
                var m = AttachBareBoard(output);
                output.WriteLine("Bare board on " + m.PortName + ": type '" + m.PortName + " <line>' to send a line as the board (e.g. a welcome)");
                return true;
            }
            string rest = line.Trim().Substring(words[0].Length).Trim();
            var manager = Managers.FirstOrDefault(x => string.Equals(x.PortName, words[0], StringComparison.OrdinalIgnoreCase));
            if (manager != null)
            {
                manager.Port.SendToHost(rest);
                // Waits (briefly) until the host read it, so a line typed right after finds its effect.
                SpinWait.SpinUntil(() => manager.Port.ToHostPending == 0, 2000);
                return true;
            }
            // The longest connection name the line starts with (a name may hold spaces).
            if (OzMessageRouter.Instance.FindAtStart(line.Trim(), out string call) is OzC_DeviceSerial device && call.StartsWith("."))
            {
                output.WriteLine(Call(device, call.Split(' ', StringSplitOptions.RemoveEmptyEntries), output));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prints log lines to the host start's output.
        /// </summary>
        private sealed class LogPrinter : OzLogConsumer
        {
            private readonly TextWriter _output;

            public LogPrinter(TextWriter output)
            {
                _output = output;
            }

            public override void Consume(OzLogMessage message)
            {
                _output.WriteLine("LOG " + message);
            }
        }

        /// <summary>
        /// A typed value as the type given: "1"/"true" for a boolean, an enum member's name, a
        /// time span ("00:00:05") or a number in invariant culture.
        /// </summary>
        internal static object ConvertArg(string text, Type t)
        {
            return t == typeof(bool) ? (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase))
                : t.IsEnum ? Enum.Parse(t, text, true)
                : t == typeof(TimeSpan) ? TimeSpan.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        private static string Call(OzC_DeviceSerial device, string[] words, TextWriter output)
        {
            string name = words[0].Substring(1);
            var args = words.Skip(1).ToArray();
            foreach (var method in device.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length))
            {
                var values = new object[args.Length];
                try
                {
                    var ps = method.GetParameters();
                    for (int i = 0; i < args.Length; i++)
                    {
                        values[i] = ConvertArg(args[i], ps[i].ParameterType);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                object result;
                try
                {
                    result = method.Invoke(device, values);
                }
                catch (TargetInvocationException ex)
                {
                    return device.Name + "." + method.Name + " failed: " + ex.InnerException?.Message;
                }
                if (result is OzGPC gpc)
                {
                    // A panel or help page the method gives is shown as the host's GUI would show it.
                    output.WriteLine(device.Name + "." + method.Name + ":");
                    OzHostGui.Show(gpc, output);
                    return "(.click <n> clicks a numbered control, .set <n> <value> changes it, .show shows the view again)";
                }
                return device.Name + "." + method.Name + (method.ReturnType == typeof(void) ? " called" : " = " + result);
            }
            return "No method " + name + " with " + args.Length + " argument(s) on " + device.Name;
        }
    }
}
