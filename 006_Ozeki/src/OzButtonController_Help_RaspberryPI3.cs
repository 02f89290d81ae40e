/*
 * Lists Raspberry Pi help resources for the button: a Python script, a wiring image, the RPi.GPIO
 * and time modules, and three parts.
 */
namespace Ozeki
{
    public class OzButtonController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino() => new string[1] { "RaspberryPI3.Button_RPI.py" };
        public override string[] Wiring() => new string[1] { "Button_RPI.png" };
        public override string[] Libs() => new string[2] { "RPi.GPIO as GPIO", "time" };
        public override string[] Parts() => new string[3] { "Raspberry PI", "Button", "Resistor 1kΩ" };
    }
}
