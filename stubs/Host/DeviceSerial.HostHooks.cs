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

        /// <summary>
        /// Saves settings given as "key=value&amp;key=value", as the settings form does: a key that
        /// names a public property of <see cref="Config"/> sets it (e.g. "MessageIfAbove=1&amp;AboveThreshold=800");
        /// the other fields are applied as tags.
        /// </summary>
        public void HostConfigure(string tags)
        {
            var rest = new Dictionary<string, string>();
            foreach (var field in (tags ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = field.IndexOf('=');
                string key = eq < 0 ? field : field.Substring(0, eq);
                string value = eq < 0 ? "" : field.Substring(eq + 1);
                var property = Config?.GetType().GetProperties().FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
                if (property != null)
                {
                    property.SetValue(Config, OzDeviceHost.ConvertArg(value, property.PropertyType));
                }
                else
                {
                    rest[key] = value;
                }
            }
            HostConfigureTags(rest);
        }

        /// <summary>
        /// Applies settings given as tags (only the polling devices take tags).
        /// </summary>
        protected virtual void HostConfigureTags(Dictionary<string, string> tags)
        {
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
        /// Applies the tags of <see cref="OzC_DeviceSerial.HostConfigure"/> (e.g. "reportabove=200,0,0").
        /// </summary>
        protected override void HostConfigureTags(Dictionary<string, string> tags)
        {
            Configure(tags);
        }
    }
}
