/*
 * Gives the help panel the Ozeki Matrix resources for a switch: the Config.OzSwitchController.ino
 * sketch, the two header libraries, and a parts list naming only a relay module.
 */
namespace Ozeki
{
    public class OzSwitch_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "Config.OzSwitchController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzSwitchController.h" };
        }
        public override string[] Parts()
        {
            return new string[] { "Ozeki Relay Module" };
        }

    }
}
