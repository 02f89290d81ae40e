/*
 * Arduino Mega 2560 help for the temperature controller. Each override returns a fixed list of
 * names: the sketch file, the wiring image, two header libraries and the hardware parts.
 */
namespace Ozeki
{
    /// ---- Arduino Mega 2560 ---- ///
    public class OzTemperatureController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            // Each call builds a new array, so a caller that changes it does not affect later
            // results.
            return new[] { "OzTempController.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Temperature_Mega.png" };
        }

        public override string[] Libs()
        {
            return new[] { "OzIDManager.h", "OzekiTemperatureController.h" };
        }

        public override string[] Parts()
        {
            return new[] { "Arduino Mega 2560", "NTC Thermistor", "Capacitor: 10 uF", "Resistor 4.7kΩ" };
        }
    }
}
