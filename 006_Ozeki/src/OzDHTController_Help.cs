/*
 * Supplies the DHT help page with four boards plus one sample message each way: a read request to
 * the device and a float reading back.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzDHTController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>
            {
                new OzDHTController_Help_ArduinoMega2560(),
                new OzDHTController_Help_ArduinoNano(),
                new OzDHTController_Help_ArduinoUno(),
                new OzDHTController_Help_RaspberryPI3()
            };
        }
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            var d = new Dictionary<string, string>();

            // The reply to read is not fixed here; it depends on which device type was uploaded to
            // the microcontroller.
            d.Add("read", "Request temperature or humidity value in float. The response to 'read' depends on the device type uploaded to the microcontroller.");

            return d;
        }

        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            var d = new Dictionary<string, string>();

            // A bare float, e.g. 35.6, which may be a temperature or a humidity depending on the
            // sensor setup.
            d.Add("35.6", "Temperature or humidity response in float coming from the sensor. DHT11 and DHT22 sensors are supported.");

            return d;
        }
    }
}
