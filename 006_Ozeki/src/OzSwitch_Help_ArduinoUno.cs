/*
 * Gives the help panel the Arduino Uno resources for a switch: the sketch, LED and relay wiring
 * images, headers and parts. With no access modifier, the class is internal.
 */
namespace Ozeki
{
    class OzSwitch_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "Config.OzSwitchController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Switch_LED_Uno.png", "Switch_Relay_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzSwitchController.h" };
        }
        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "A device connected to a digital (or pwm) output" };
        }

    }
}
