/*
 * Lists the script, wiring image, imports and parts for the Raspberry Pi page of the DHT help.
 */
namespace Ozeki
{
    public class OzDHTController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "OzDHT11Test.py" };
        }

        public override string[] Wiring()
        {
            return new string[] { "DHT-11_RPI.png" };
        }

        public override string[] Libs()
        {
            // Python import phrases for the script, not header files as on the Arduino pages.
            return new string[] { "RPi.GPIO as GPIO", "time" };
        }

        public override string[] Parts()
        {
            return new string[] { "Raspberry PI", "DHT11 or DHT22 sensor", "Resistor 4.7k\u03a9" };
        }
    }
}
