/*
 * Builds the help pages for the ultrasonic sensor. Each board class overrides four lists: the
 * sketch or script to load, the wiring images, the libraries needed and the hardware parts.
 * OzUltraSonic_Help gathers one instance of every board class in a fixed order. It also supplies
 * the example messages sent to the device and received from it. Adding a board means writing
 * another subclass of a board help base and adding an instance of it to getBoards.
 */
using System;
using System.Collections.Generic;


namespace Ozeki
{
    /// <summary>
    /// Help for the Mega 2560, which uses its own sketch and wiring image and the same two headers
    /// as the Nano, Uno and matrix boards.
    /// </summary>
    public class OzUltraSonic_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        // .ino
        public override string[] Ino()
        {
            // The file names returned here are used as given; no other code shown here checks
            // them.
            return new string[] { "OzUltraSonic.ino" };
        }


        // images
        public override string[] Wiring()
        {
            return new string[] { "Ultrasonic_Mega.png" };
        }


        // IDE / .ino /  .hpp
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzUltraSonicController.h" };
        }

        // only if the device requires something extra
        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "Ultrasonic sensor(s)" };
        }
    }

    /// <summary>
    /// Help for the Nano; its sketch name refers to the Mega 2560 sketch file, while its wiring
    /// image and parts list are its own.
    /// </summary>
    public class OzUltraSonic_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        // .ino
        public override string[] Ino()
        {
            // This is the same file name that the Uno help returns.
            return new string[] { "ArduinoMega2560.OzUltraSonic.ino" };
        }


        // images
        public override string[] Wiring()
        {
            return new string[] { "Ultrasonic_Nano.png" };
        }


        // IDE / .ino /  .hpp
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzUltraSonicController.h" };
        }

        // only if the device requires something extra
        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "Ultrasonic sensor(s)" };
        }
    }

    /// <summary>
    /// Help for the Uno; it uses the same sketch file as the Nano and has its own wiring image.
    /// </summary>
    public class OzUltraSonic_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        // .ino
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzUltraSonic.ino" };
        }

        // images
        public override string[] Wiring()
        {
            return new string[] { "Ultrasonic_Uno.png" };
        }

        // IDE / .ino /  .hpp
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzUltraSonicController.h" };
        }

        // only if the device requires something extra
        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "Ultrasonic sensor(s)" };
        }
    }

    /// <summary>
    /// Help for the matrix board, which has its own sketch and lists the ultrasonic module as a
    /// part.
    /// </summary>
    public class OzUltraSonic_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        // .ino
        public override string[] Ino()
        {
            return new string[] { "OzMatrixUltraSonic.ino" };
        }


        // images
        public override string[] Wiring()
        {
            return new string[] { "Ultrasonic_Matrix.png" };
        }


        // IDE / .ino /  .hpp
        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzUltraSonicController.h" };
        }

        // only if the device requires something extra
        public override string[] Parts()
        {
            return new string[] { "Ozeki Ultrasonic Module", "Ultrasonic sensor(s)" };
        }
    }

    /// <summary>
    /// Help for the Raspberry Pi, which uses a Python test script instead of an Arduino sketch.
    /// </summary>
    public class OzUltraSonic_Help_RaspberryiPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        // .py
        public override string[] Ino()
        {
            // Ino returns the script name here because the base lists have no separate slot for
            // scripts.
            return new string[] { "OzUltrasonicTest.py" };
        }

        // images
        public override string[] Wiring()
        {
            return new string[] { "Ultrasonic_RPI.png" };
        }


        // IDE / .ino /  .hpp
        public override string[] Libs()
        {
            // For this board the entries are Python import names rather than header files.
            return new string[] { "RPi.GPIO as GPIO", "time" };
        }

        // only if the device requires something extra
        public override string[] Parts()
        {
            // A logic level converter is listed only for this board.
            return new string[] { "Raspberry PI", "Ultrasonic sensor(s)", "Logic Level Converter(s)" };
        }
    }


    /// <summary>
    /// Top-level help for the ultrasonic device, which GetHelpGPC on the sensor creates.
    /// </summary>
    public class OzUltraSonic_Help
        : OzGPC_DeviceSerial_Help
    {
        // there can be any number of boards and it is automatically made
        // TO have a customized board help you need to inherit the board
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            // Boards appear in the order of this list, and each call creates new instances.
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzUltraSonic_Help_ArduinoMega2560(),
                new OzUltraSonic_Help_ArduinoNano(),
                new OzUltraSonic_Help_ArduinoUno(),
                new OzUltraSonic_Help_OzekiMatrix(),
                new OzUltraSonic_Help_RaspberryiPI3(),
            };
        }

        // send to device
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            // "read" is the single command documented as sent to the device.
            return new Dictionary<string, string>()
            {
                { "read", 
                    "Requests the linear distance between an object and the ultrasonic transceiver in mm." 
                },
            };
        }

        // send from device
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            // A bare number such as 105.5 is a distance in millimetres.
            return new Dictionary<string, string>()
            {
                { "105.5",
                    "The object distance in mm. The measurement is in float, but most sensors are not so accurate."
                },
            };
        }
    }
}
