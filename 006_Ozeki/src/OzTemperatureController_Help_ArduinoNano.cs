/*
 * Arduino Nano help for the temperature controller. Each override returns a fixed list of names:
 * the sketch, the wiring image, the header libraries and the parts.
 */
namespace Ozeki
{
    /// ---- Arduino Nano ---- ///
    public class OzTemperatureController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {

        public override string[] Ino()
        {
            // Unlike the Mega help, this sketch name carries a board prefix. The libraries and
            // parts match the Mega's, apart from the board name.
            return new[] { "ArduinoMega2560.OzTempController.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Temperature_Nano.png" };
        }

        public override string[] Libs()
        {
            return new[] { "OzIDManager.h", "OzekiTemperatureController.h" };
        }

        public override string[] Parts()
        {
            return new[] { "Arduino Nano", "NTC Thermistor", "Capacitor: 10 uF", "Resistor 4.7kΩ" };
        }
    }
}
