/*
 * Supplies help content for the analog sensor. There is one board class each for Arduino Mega
 * 2560, Nano, Uno and the Ozeki Matrix, and each returns the names of the sketch, the wiring image
 * and the header files plus a parts list. OzAnalogSensor_Help collects those boards and adds
 * example messages in both directions. The arrays hold file names and display strings only, and
 * nothing here opens the files. OzAnalogSensor.GetHelpGPC creates OzAnalogSensor_Help, sets its
 * Device and calls Init.
 */
namespace Ozeki
{
    public class OzAnalogSensor_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        /// <summary>
        /// All four board classes return this same sketch name and the same two headers. Only the
        /// wiring image and the parts list differ from board to board.
        /// </summary>
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogSensorTest.ino" };
        }

        public override string[] Wiring()
        {
            // Wiring image for the Mega board. Each board class names its own image.
            return new string[] { "Analog_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogSensor.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "Analog sensor" };
        }
    }

    public class OzAnalogSensor_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogSensorTest.ino" };
        }

        /// <summary>
        /// Nano-specific wiring image. The sketch and headers are shared with the Mega entry.
        /// </summary>
        public override string[] Wiring()
        {
            return new string[] { "Analog_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogSensor.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "Analog sensor" };
        }
    }

    public class OzAnalogSensor_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogSensorTest.ino" };
        }

        /// <summary>
        /// Uno-specific wiring image. The sketch and headers are shared with the Mega entry.
        /// </summary>
        public override string[] Wiring()
        {
            return new string[] { "Analog_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogSensor.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "Analog sensor" };
        }
    }

    /// <summary>
    /// Help page for OzAnalogSensor. Its board list and its two message tables are what this class
    /// provides to the base help type.
    /// </summary>
    public class OzAnalogSensor_Help : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// Builds a new list on each call, holding the four board help objects in Mega, Nano, Uno,
        /// Matrix order. A new board needs its own help class added here.
        /// </summary>
        protected override System.Collections.Generic.List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new System.Collections.Generic.List<OzGPC_DeviceSerial_HelpOfBoard>() { new OzAnalogSensor_Help_ArduinoMega2560(), new OzAnalogSensor_Help_ArduinoNano(), new OzAnalogSensor_Help_ArduinoUno(), new OzAnalogSensor_Help_OzekiMatrix() };
        }

        /// <summary>
        /// Keys are message texts and values are HTML descriptions. Of these keys, only 'read' is
        /// handled in OzAnalogSensor.In, and other text goes on to base.In.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, string> exampleMessagesToDevice()
        {
            return new System.Collections.Generic.Dictionary<string, string>()
            {
                { "read", "Reads the sensor. The microcontroller will respond with a value." },
                { "configure", @"This is a configuration message. The configuration parameter should be provided between tags.<UL>
            <LI><b>reportabove</b> - Requests analog value if it goes above the provided limit. The limit should range between 0 and 1023.</LI>
            <LI><b>reportbelow</b> - Requests analog value if it goes below the provided limit. The limit should range between 0 and 1023. </LI>
            <LI><b>reportChange</b> - Requests analog value if it changes more then the provided threshold. The threshold should range between 0 and 1023.</LI>
            <LI><b>reportPeriodic</b> - It sets the delay in seconds between receiving analog values.</LI>
            </UL>
        " }
            };
        }

        /// <summary>
        /// The sample reading has two decimals and lies in the 0.00 to 1023.00 range given in its
        /// description.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, string> exampleMessagesFromDevice()
        {
            return new System.Collections.Generic.Dictionary<string, string>()
            {
                { "562.00", @"This is an example reading. The analog signal is converted to a value between 0.00 and 1023.00 by the ADC converter.<br/>
                                The analog value can be requested or it can be triggered as an event. Find commands above to see how to configure analog events." }
            };
        }
    }

    /// <summary>
    /// Creates the instructions for how to launch ArduinoMega2560.OzAnalogSensorTest.ino firmware example on an Ozeki Matrix microcontroller.<br/>
    /// The firmware uses the functions from OzAnalogSensor.h library.
    /// </summary>
    public class OzAnalogSensor_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzAnalogSensorTest.ino" };
        }

        public override string[] Wiring()
        {
            // Uses a module wiring image.
            return new string[] { "Analog_Module.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzAnalogSensor.h" };
        }

        /// <summary>
        /// Lists the module alone as the part, unlike the Arduino entries, which list the board
        /// plus an analog sensor.
        /// </summary>
        public override string[] Parts()
        {
            return new string[] { "Ozeki Analog Module" };
        }
    }
}
