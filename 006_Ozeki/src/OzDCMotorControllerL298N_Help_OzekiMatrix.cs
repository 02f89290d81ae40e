/*
 * Lists the sketch, wiring image, libraries and parts shown on the Ozeki Matrix board page of the
 * DC motor help.
 */
namespace Ozeki
{
    public class OzDCMotorControllerL298N_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "DCMotorTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "DC_Motor_Matrix.png" };
        }

        public override string[] Libs()
        {
            // Two header names the sketch relies on: the ID manager and the motor driver.
            return new string[] { "OzIDManager.h", "OzDCMotorControllerL298N.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Ozeki DC Motor Driver", "DC Motor(s)" };
        }
    }
}
