/*
 * Help page data for the ID manager: one description per supported board, each naming the sketch,
 * library header and parts to show, plus a help class that lists the four boards. All four boards
 * point at the same Mega 2560 test sketch and the same OzIDManager.h header. They differ in the
 * part name, and only the Uno class also supplies its own Wiring list. OzIDManager.GetHelpGPC
 * creates OzIDManager_Help, sets its Device and calls Init.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzIDManager_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzIDManagerTest.ino" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560" };
        }
    }

    public class OzIDManager_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            // Reuses the Mega 2560 sketch name, as do the Uno and Matrix classes.
            return new string[] { "ArduinoMega2560.OzIDManagerTest.ino" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano" };
        }
    }

    public class OzIDManager_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzIDManagerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno" };
        }
    }

    public class OzIDManager_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzIDManagerTest.ino" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Ozeki Matrix Module" };
        }
    }

    public class OzIDManager_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            // Returns a new list of board objects on each call, one per board: Mega 2560, Nano,
            // Uno and the Ozeki Matrix module.
            return new List<OzGPC_DeviceSerial_HelpOfBoard>() 
            {
                new OzIDManager_Help_ArduinoMega2560(), new OzIDManager_Help_ArduinoNano(), new OzIDManager_Help_ArduinoUno(), new OzIDManager_Help_OzekiMatrix() 
            };
        }
    }
}
