/*
 * A DHT temperature and humidity sensor built on OzAnalogSensor, adding only a help panel. The
 * panel reuses the DHT controller's help, so the sensor shows the same board pages and example
 * messages.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzDHTController_TypeIcon.svg")]
    [OzA_NiceTypeName("DHT Sensor")]
    [OzA_Description("DHT sensors can measure temperature and humidity.\r\n" +
                        "                        You can receive fresh measurements every 2 seconds in the form of digital signals.\r\n" +
                        "                        DHT11 can sense temperature from 0 to 50 °C and humidity from 20 to 80% RH. DHT22 can sense temperature from -40 to 80 °C\r\n" +
                        "                        and humidity from 0 to 100% RH.\r\n" +
                        "                        The DHT Controller Device manages communication between a DHT sensor and the current Ozeki software.")]
    [DataContract(Name = "OzDHTSensor", Namespace = "Ozeki")]
    public class OzDHTSensor : OzAnalogSensor, IOzHelp
    {
        /// <summary>
        /// Matches the file named in the class's OzA_Icon attribute.
        /// </summary>
        public const string OzDHTControllerIcon = "OzDHTController_TypeIcon.svg";

        /// <summary>
        /// Builds an OzDHTController_Help bound to this sensor, assigning Device before Init is
        /// called.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzDHTController_Help gpc = new OzDHTController_Help();
            gpc.Device = this;
            gpc.Init();

            return gpc;
        }
    }
}
