/*
 * Builds the temperature controller's serial-device help. It returns one help object for each
 * supported board and adds three commands the device accepts to the base class's table of example
 * messages, where each key is the text sent and each value its description.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzTemperatureController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            /// ---- Arduino Mega 2560 ---- ///
            OzTemperatureController_Help_ArduinoMega2560 mega = new OzTemperatureController_Help_ArduinoMega2560();
            
            /// ---- Arduino Nano ---- ///
            OzTemperatureController_Help_ArduinoNano nano = new OzTemperatureController_Help_ArduinoNano();
            
            /// ---- Arduino Uno ---- ///
            OzTemperatureController_Help_ArduinoUno uno = new OzTemperatureController_Help_ArduinoUno();

            // The boards come in a fixed order: Mega, then Nano, then Uno. Each call creates new
            // help objects.
            return new List<OzGPC_DeviceSerial_HelpOfBoard>() { mega, nano, uno };
        }

        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            // Starting from the base table keeps the shared examples. Dictionary.Add throws if the
            // base table already holds any of these three keys.
            var d = base.exampleMessagesToDevice();
            d.Add("24.5", "Sets the desired temperature of the temperature controller.");
            d.Add("reporton", "Turns on reporting. The device will show the temperature value every 2 seconds.");
            d.Add("reportoff", "Turns off reporting.");
            return d;
        }


    }
}
