using System.Reflection;
using System.Text.RegularExpressions;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// Helpers over <see cref="DeviceBoard"/>: a bare board that says its welcome, the lines sent to
    /// a device without their id and t, and the panel controls a test clicks.
    /// </summary>
    internal static class Boards
    {
        /// <summary>
        /// Runs when the test assembly loads: tests block their threads while they wait, and the
        /// framework's answer timeouts and the drivers' timers run on pool threads, which must not
        /// wait seconds for the pool to grow.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void GrowThreadPool()
        {
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), io);
        }

        /// <summary>
        /// A bare board that says the welcome of one device (c=welcome&amp;id=..&amp;type=..) and
        /// returns its driver once connected. Commands whose answer the driver never marks go on
        /// after 100 ms.
        /// </summary>
        public static T Bare<T>(string welcome, out DeviceBoard board) where T : OzC_DeviceSerial
        {
            board = DeviceBoard.AttachBare();
            board.Manager.Protocol.ResponseTimeout = TimeSpan.FromMilliseconds(100);
            var connected = new ManualResetEventSlim();
            board.Manager.OnDeviceAdded += (s, e) => connected.Set();
            board.BoardSays(welcome);
            Xunit.Assert.True(connected.Wait(3000), "No driver for " + welcome);
            return board.Device<T>();
        }

        /// <summary>An emulated board and its driver.</summary>
        public static T Emulated<T>(DeviceEmulator emulator, out DeviceBoard board) where T : OzC_DeviceSerial
        {
            board = DeviceBoard.Attach(emulator);
            return board.Device<T>();
        }

        /// <summary>The lines sent to the device, without "&amp;id=" and "&amp;t=".</summary>
        public static List<string> SentTo(this DeviceBoard board, OzC_DeviceSerial device, int count)
        {
            return board.WaitSent(count).Select(l => Regex.Replace(l.Replace("&id=" + device.ID, ""), "&t=\\d+", "")).ToList();
        }

        /// <summary>The panel's (private) control field of that name.</summary>
        public static T Control<T>(object panel, string field) where T : OzGPC
        {
            for (var t = panel.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    return (T)f.GetValue(panel);
                }
            }
            throw new ArgumentException(panel.GetType().Name + " has no field " + field);
        }

        /// <summary>Clicks the panel's button of that field.</summary>
        public static void Click(object panel, string field, OzAjaxUpdateArgs args = null)
        {
            Control<OzGPC>(panel, field).JS.HostClick(panel, args);
        }
    }
}
