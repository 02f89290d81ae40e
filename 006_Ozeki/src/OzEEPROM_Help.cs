/*
 * Supplies the help content the device page shows for the EEPROM controller, with one class per
 * supported board. Each board class overrides four methods that return fixed string arrays naming
 * the sketch file, the wiring, the required headers and the parts for that board.
 * OzEEPROMController_Help gathers these board objects through getBoards, and the order of that
 * list is the order in which they reach the base help type. The Format entry differs from the
 * others: it takes a board type through its constructor, adds a justified paragraph through
 * GetBoardHelp, and lists every supported board as its parts.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Help for running the EEPROM manager test sketch on an Arduino Mega 2560, which needs the
    /// OzIDManager.h header.
    /// </summary>
    public class OzEEPROMController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[]
            {
                "ArduinoMega2560.OzEEPROMManagerTest.ino"
            };
        }

        public override string[] Wiring()
        {
            return new string[]
            {
                ""
            };
        }

        public override string[] Libs()
        {
            return new string[]
            {
                "OzIDManager.h"
            };
        }

        public override string[] Parts()
        {
            return new string[]
            {
                "Arduino Mega 2560"
            };
        }
    }

    /// <summary>
    /// Nano variant of the same help. Only the parts entry differs from the Mega 2560 class; the
    /// sketch and header names are identical.
    /// </summary>
    public class OzEEPROMController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[]
            {
                "ArduinoMega2560.OzEEPROMManagerTest.ino"
            };
        }

        public override string[] Wiring()
        {
            return new string[]
            {
                ""
            };
        }

        public override string[] Libs()
        {
            return new string[]
            {
                "OzIDManager.h"
            };
        }

        public override string[] Parts()
        {
            return new string[]
            {
                "Arduino Nano"
            };
        }
    }

    /// <summary>
    /// Uno variant. Like the Nano entry, it reuses the Mega 2560 sketch name and header and changes
    /// only the part.
    /// </summary>
    public class OzEEPROMController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[]
            {
                "ArduinoMega2560.OzEEPROMManagerTest.ino"
            };
        }

        public override string[] Wiring()
        {
            return new string[]
            {
                ""
            };
        }

        public override string[] Libs()
        {
            return new string[]
            {
                "OzIDManager.h"
            };
        }

        public override string[] Parts()
        {
            return new string[]
            {
                "Arduino Uno"
            };
        }
    }

    /// <summary>
    /// Help entry for erasing the EEPROM with a separate format sketch. Unlike the per-board
    /// classes, it passes a board type to the base constructor, so one class can stand for several
    /// boards.
    /// </summary>
    public class OzEEPROMController_Help_Format : OzGPC_DeviceSerial_HelpOfBoard
    {
        public OzEEPROMController_Help_Format(OzBoardType boardType) : base(boardType)
        {
        }

        /// <summary>
        /// Paragraph shown above the format sketch. Each line break in the literal is followed by a
        /// run of spaces, and those spaces are part of the string itself.
        /// </summary>
        private static readonly string _boardHelp =
            "Arduino microcontrollers, such as the Arduino Nano and Arduino Mega have a built in persistent storage called EEPROM." +
            "\r\n            This storage is often filled with garbage, when you get a new arduino. The first thing you should do before you start to" +
            "\r\n            use your Arduino is to clear the EEPROM. The following code can be used to do this. It erases the EEPROM, and when it" +
            "\r\n            completes, it starts to blink the built in led. We recommend you to perform this 'Format' operation on all your arduino" +
            "\r\n            devices, before you start to use them with Ozeki.";

        public override string[] Ino()
        {
            return new[]
            {
                "OzEEPROMFormat.ino"
            };
        }

        public override string[] Wiring()
        {
            return new[]
            {
                ""
            };
        }

        public override string[] Libs()
        {
            return new[]
            {
                ""
            };
        }

        public override string[] Parts()
        {
            return new[]
            {
                "Arduino Mega 2560",
                "Arduino Nano",
                "Arduino Uno",
                "or any Ozeki Matrix Module"
            };
        }

        /// <summary>
        /// Wraps the paragraph in a label with justified text. CSSUpdate is called after TextAlign
        /// is set, the same set-then-update order used for every CSS change in these files.
        /// </summary>
        public override OzGPC GetBoardHelp()
        {
            var lb = new OzGPC_Label(_boardHelp);
            lb.CSS.Text.TextAlign = TextAlign.Justify;
            lb.CSSUpdate();
            return lb;
        }
    }

    public class OzEEPROMController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            // Five entries in display order: the three Arduino boards, the Ozeki Matrix module,
            // and then the format help built for OzBoardType.OzExtensionModule. A new board needs
            // both its own help class and an entry here.
            return new List<OzGPC_DeviceSerial_HelpOfBoard>
            {
                new OzEEPROMController_Help_ArduinoMega2560(),
                new OzEEPROMController_Help_ArduinoNano(),
                new OzEEPROMController_Help_ArduinoUno(),
                new OzEEPROMController_Help_OzekiMatrix(),
                new OzEEPROMController_Help_Format(OzBoardType.OzExtensionModule)
            };
        }
    }

    /// <summary>
    /// Matrix module variant, sharing the sketch and header names used by the Arduino entries.
    /// </summary>
    public class OzEEPROMController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[]
            {
                "ArduinoMega2560.OzEEPROMManagerTest.ino"
            };
        }

        public override string[] Wiring()
        {
            return new string[]
            {
                ""
            };
        }

        public override string[] Libs()
        {
            return new string[]
            {
                "OzIDManager.h"
            };
        }

        public override string[] Parts()
        {
            return new string[]
            {
                "Ozeki Matrix Module"
            };
        }
    }
}
