// Stands in for the host program's web GUI controls used by the serial device panels and help pages.
// Plain classes holding what the code sets; nothing is rendered.

namespace Ozeki
{
    /// <summary>
    /// The base of a device's panel: it knows the device it controls and keeps an event list.
    /// </summary>
    public partial class OzGPC_Device : OzGPC
    {
        /// <summary>The device the panel controls.</summary>
        public OzC_DeviceSerial ControlledDevice { get; protected set; }

        /// <summary>The events the panel listed, oldest first.</summary>
        public List<string> Events { get; } = new List<string>();

        /// <summary>Creates the panel of a device.</summary>
        public OzGPC_Device(OzC_DeviceSerial device)
        {
            ControlledDevice = device;
        }

        /// <summary>Adds a line to the panel's event list.</summary>
        public void AppendEvent(string text)
        {
            lock (Events)
            {
                Events.Add(text);
            }
        }
    }
}
