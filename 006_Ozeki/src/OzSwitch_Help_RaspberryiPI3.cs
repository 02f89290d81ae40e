/*
 * Gives the help panel Raspberry Pi 3 resources for a switch. Here Ino names a Python script, and
 * Libs lists Python import entries instead of headers, alongside LED and relay wiring images.
 */
namespace Ozeki
{
    public class OzSwitch_Help_RaspberryiPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "OzSwitchTest.py" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Switch_LED_RPI.png", "Switch_Relay_RPI.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "RPi.GPIO as GPIO", "time" };
        }
        public override string[] Parts()
        {
            return new string[] { "Raspberry PI", "A device connected to a digital (or pwm) output" };
        }

    }
}
