using System.Text;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// A board joined to its driver as the host start joins them (OzDeviceHost on a virtual port,
    /// Loader_Sensors run), with what went over the port and to the engine recorded.
    /// </summary>
    internal sealed class DeviceBoard : TextWriter
    {
        private const int Timeout = 3000;
        private readonly List<string> _lines = new List<string>();

        static DeviceBoard()
        {
            new Loader_Sensors().CreateFeatures(null);
        }

        public OzSerialDeviceManager Manager { get; private set; }

        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>Attaches an emulated board.</summary>
        public static DeviceBoard Attach(DeviceEmulator emulator)
        {
            var b = new DeviceBoard();
            b.Manager = OzDeviceHost.AttachEmulator(emulator, b);
            return b;
        }

        /// <summary>Attaches a bare board whose lines the test sends.</summary>
        public static DeviceBoard AttachBare()
        {
            var b = new DeviceBoard();
            b.Manager = OzDeviceHost.AttachBareBoard(b);
            return b;
        }

        /// <summary>Records a line the host start would print.</summary>
        public override void WriteLine(string value)
        {
            lock (_lines)
            {
                _lines.Add(value);
                Monitor.PulseAll(_lines);
            }
        }

        /// <summary>Waits for the driver of that type and returns it.</summary>
        public T Device<T>() where T : OzC_DeviceSerial
        {
            T d = null;
            Wait(() => (d = Manager.Devices.OfType<T>().FirstOrDefault()) != null, "device " + typeof(T).Name);
            return d;
        }

        /// <summary>The lines the host sent to the board, without the "VCOMn > " prefix.</summary>
        public List<string> Sent => Lines(" > ");

        /// <summary>The lines the board sent to the host.</summary>
        public List<string> Received => Lines(" < ");

        private List<string> Lines(string marker)
        {
            lock (_lines)
            {
                return _lines.Where(l => l.StartsWith(Manager.PortName + marker)).Select(l => l.Substring(l.IndexOf(marker) + 3)).ToList();
            }
        }

        /// <summary>Waits until the condition holds (it is checked after each recorded line).</summary>
        public void Wait(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddMilliseconds(Timeout);
            lock (_lines)
            {
                while (!condition())
                {
                    var left = end - DateTime.UtcNow;
                    Assert.True(left > TimeSpan.Zero, "Timed out waiting for " + what);
                    Monitor.Wait(_lines, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
            }
        }

        /// <summary>Waits until the board received that many lines and returns them.</summary>
        public List<string> WaitSent(int count)
        {
            Wait(() => Sent.Count >= count, count + " lines to the board");
            return Sent;
        }

        /// <summary>Waits until the host received that many lines and returns them.</summary>
        public List<string> WaitReceived(int count)
        {
            Wait(() => Received.Count >= count, count + " lines from the board");
            return Received;
        }

        /// <summary>Sends a line as the bare board.</summary>
        public void BoardSays(string line)
        {
            Manager.Port.SendToHost(line);
        }

        /// <summary>Delivers a typed message to the driver, as the host start does.</summary>
        public static OzProcResult Say(OzC_DeviceSerial device, string text)
        {
            return OzMessageRouter.Instance.Deliver(device, new OzMessage { FromConnection = "console", ToConnection = device.ID, Text = text });
        }

        /// <summary>Collects what a driver sends to the message engine.</summary>
        public static List<string> EngineOutput(OzC_DeviceSerial device)
        {
            var list = new List<string>();
            OzMessageRouter.Instance.OnMessageOut += (s, e) =>
            {
                if (s == device)
                {
                    lock (list)
                    {
                        list.Add(e.Item.Text);
                    }
                }
            };
            return list;
        }
    }
}
