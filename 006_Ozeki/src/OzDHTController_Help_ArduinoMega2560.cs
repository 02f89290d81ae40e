/*
 * Lists the sketch, wiring image, libraries and parts for the Arduino Mega page of the DHT help.
 */
namespace Ozeki
{
    public class OzDHTController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "OzDHTControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "DHT-11_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzDHTController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "DHT11 or DHT22 sensor", "Resistor 4.7k\u03a9" };
        }
    }
}
