/*
 * Help page data for the IR transceiver. There are per-board descriptions for Mega 2560, Nano and
 * Uno, each listing a receiver sketch and a sender sketch, matching receiver and transmitter
 * wiring images, the OzIDManager.h and OzIRTransceiver.h headers, and the parts list.
 * OzIRTransceiverHelp gathers the three boards and supplies example messages in both directions.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzIRTransceiver_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            // The two sketches come in the same order as the two wiring images, receiver first.
            return new string[] { "OzIRTransceiverReceiver.ino", "OzIRTransceiverSender.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "IR_Receiver_Mega.png", "IR_Transmitter_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzIRTransceiver.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "1838B infrared receiver", "Infrared LED", "Resistor 100Ω" };
        }
    }

    public class OzIRTransceiver_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "OzIRTransceiverReceiver.ino", "OzIRTransceiverSender.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "IR_Receiver_Nano.png", "IR_Transmitter_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzIRTransceiver.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "1838B infrared receiver", "Infrared LED", "Resistor 100Ω" };
        }
    }

    public class OzIRTransceiver_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "OzIRTransceiverReceiver.ino", "OzIRTransceiverSender.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "IR_Receiver_Uno.png", "IR_Transmitter_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzIRTransceiver.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "1838B infrared receiver", "Infrared LED", "Resistor 100Ω" };
        }
    }

    public class OzIRTransceiverHelp : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            // Unlike the ID manager help, no Ozeki Matrix board is listed.
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzIRTransceiver_Help_ArduinoMega2560(), new OzIRTransceiver_Help_ArduinoNano(), new OzIRTransceiver_Help_ArduinoUno()
            };
        }

        /// <summary>
        /// Keys are messages typed by the user, in the form protocol_hex or a bare hex value.
        /// OzGPC_IRTransceiver_Test splits them at the underscore and sends a bare value with an
        /// empty protocol, which these descriptions say uses the last set protocol.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            return new Dictionary<string, string>()
            {
                {"sony_0xf4d","Sends a hexadecimal value using Sony protocol." },
                {"samsung_0xe0e0a05f","Sends a hexadecimal value using Samsung protocol." },
                {"0xf53b340c","Sends a hexadecimal value using the last set protocol." }
            };
        }

        /// <summary>
        /// Shows the form of a received message: protocol and hex value joined by an underscore.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            return new Dictionary<string, string>()
            {
                {"panasonic_0xdbdbe0e0a05f", "A 48 bit value with Panasonic protocol was received by the receiver." },
            };
        }
    }
}
