/*
 * Lists the script, wiring image, imports and parts shown on the Raspberry Pi page of the DC motor
 * help.
 */
namespace Ozeki
{
    public class OzDCMotorControllerL298N_Help_RaspberryPI3 :
        OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            // For this board Ino returns a .py script name, and Libs returns a Python import
            // phrase instead of a header file.
            return new string[] { "RaspberryPI3.DC_Motor_RPI.py" };
        }

        public override string[] Wiring()
        {
            return new string[] { "DC_Motor_RPI.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "RPi.GPIO as GPIO" };
        }

        public override string[] Parts()
        {
            return new string[] { "Raspberry PI", "DC Motor Controller Board LM298", "DC Motor(s)" };
        }
    }
}
