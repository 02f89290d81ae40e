/*
 * Supplies the DC motor help page with its five supported boards and the sample speed messages a
 * user can send to the device.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzDCMotorControllerL298NHelp : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>
            {
                new OzDCMotorControllerL298N_Help_ArduinoMega2560(),
                new OzDCMotorControllerL298N_Help_ArduinoNano(),
                new OzDCMotorControllerL298N_Help_ArduinoUno(),
                new OzDCMotorControllerL298N_Help_OzekiMatrix(),
                new OzDCMotorControllerL298N_Help_RaspberryPI3()
            };
        }

        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            var d = new Dictionary<string, string>();

            // Each key is a message In accepts. "30" parses as one speed for both motors, and
            // "30,-30" fails the plain-number parse and becomes speedA 30, speedB -30.
            d.Add("30", "Example speed message. It turns the motor(s) with the given speed percentage.");
            d.Add("-30", "Example speed message. It turns the motor(s) with the given speed percentage. The minus sign means opposite direction.");
            d.Add("30,-30", "Example speed message. It turns the motor(s) with the given speed percentage. You can specify each motor's speed.");

            return d;
        }
    }
}
