/*
 * Lists the sketch, wiring image, libraries and parts for the Arduino Uno page of the DHT help.
 */
namespace Ozeki
{
    public class OzDHTController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "OzDHTControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            // Only the wiring image and the board name differ from the Mega and Nano pages; the
            // sketch and libraries are the same.
            return new string[] { "DHT-11_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzDHTController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "DHT11 or DHT22 sensor", "Resistor 4.7k\u03a9" };
        }
    }
}
