/*
 * Supplies the help content for the DC motor controller on an Arduino Mega 2560. The four
 * overrides return the sketch file, the wiring image, the header libraries and the parts list.
 * Each call builds a new string array.
 */
namespace Ozeki
{
    public class OzDCMotorControllerL298N_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "DCMotorTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "DC_Motor_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[]
            {
                "OzIDManager.h",
                "OzDCMotorControllerL298N.h"
            };
        }

        public override string[] Parts()
        {
            return new string[]
            {
                "Arduino Mega 2560",
                "DC Motor Controller Board LM298",
                "DC Motor(s)"
            };
        }


    }
}
