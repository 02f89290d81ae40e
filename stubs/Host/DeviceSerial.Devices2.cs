// Stands in for the host program's device pages and device manager: what they call on a serial device
// driver when a user opens its panel, saves its settings form or gives it settings as tags (plain:
// each hook runs the driver's own override), and the driver class a welcome names when no loader
// registered it.

namespace Ozeki
{
    public partial class OzC_DeviceSerial
    {
        /// <summary>
        /// Creates the device's panel, as the host does when its page is opened: the one InitGUI
        /// creates, else the one GetTestGPC gives (null when the device has neither).
        /// </summary>
        public OzGPC_Device HostInitGUI()
        {
            return InitGUI() ?? GetTestGPC() as OzGPC_Device;
        }
    }

    public partial class OzSerialDeviceManager
    {
        /// <summary>
        /// The driver class a welcome's type names when no registered type matches it (the drivers
        /// no loader registers, e.g. the keyboard or the browser controller); else null.
        /// </summary>
        public static Type FindDriverClass(string welcomeType)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Ozeki." + welcomeType, false))
                .FirstOrDefault(t => t != null && !t.IsAbstract && typeof(OzC_DeviceSerial).IsAssignableFrom(t));
        }
    }

    public partial class OzDeviceSerialPolling
    {
        /// <summary>
        /// Applies the settings after the user saved the settings form.
        /// </summary>
        public void HostConfigUpdated()
        {
            ConfigUpdated(Config);
        }

        /// <summary>
        /// Applies settings given as tags "key=value&amp;key=value" (e.g. "reportabove=200,0,0").
        /// </summary>
        public void HostConfigure(string tags)
        {
            var dict = new Dictionary<string, string>();
            foreach (var field in (tags ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = field.IndexOf('=');
                dict[eq < 0 ? field : field.Substring(0, eq)] = eq < 0 ? "" : field.Substring(eq + 1);
            }
            Configure(dict);
        }
    }
}
