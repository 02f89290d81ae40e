/*
 * Arduino Uno help for the temperature controller. Each override returns a fixed list of names:
 * the sketch, the wiring image, the header libraries and the parts.
 */
namespace Ozeki
{
    /// ---- Arduino Uno ---- ///
    public class OzTemperatureController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            // This returns the same board-prefixed sketch name as the Nano help. Only the wiring
            // image and the first part differ between the two boards.
            return new[] { "ArduinoMega2560.OzTempController.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Temperature_Uno.png" };
        }

        public override string[] Libs()
        {
            return new[] { "OzIDManager.h", "OzekiTemperatureController.h" };
        }

        public override string[] Parts()
        {
            return new[] { "Arduino Uno", "NTC Thermistor", "Capacitor: 10 uF", "Resistor 4.7kΩ" };
        }
    }
}
