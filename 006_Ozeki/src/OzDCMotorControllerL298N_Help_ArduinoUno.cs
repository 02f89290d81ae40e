/*
 * Supplies the help content for the DC motor controller on an Arduino Uno. The four overrides
 * return the sketch file, the wiring image, the header libraries and the parts list. Each call
 * builds a new string array.
 */
namespace Ozeki
{
    public class OzDCMotorControllerL298N_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.DCMotorTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "DC_Motor_Uno.png" };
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
                "Arduino Uno",
                "DC Motor Controller Board LM298",
                "DC Motor(s)"
            };
        }


    }
}
