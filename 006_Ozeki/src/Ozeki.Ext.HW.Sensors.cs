/*
 * Defines three device types for the serial device framework: an NFC card reader, an optical gate
 * and an RGB LED controller, each with per-board help pages, and, for the optical gate and the RGB
 * LED, a config class and an emulator. Each help class returns board entries whose Ino, Wiring,
 * Libs and Parts arrays name the sketch or script, wiring image, libraries and components for one
 * board, plus sample messages to or from the device. The NFC reader turns an incoming "nfcreader"
 * PDU into a detection log entry and an OnNfcChanged event, and, when messaging is enabled, into
 * an engine message carrying the card ID. The emulators answer selected commands with a PDU named
 * after the command plus "_resp". The RGB test panel keeps its channel pickers and color picker in
 * step and sends luminance and RGB values to the device when Set is clicked.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    #region NFCREADER
    #region OzNfcController_Help_ArduinoMega2560
    /// <summary>
    /// Board entry returned by OzNfcControllerHelp.getBoards for the Mega. Ino lists one sketch per
    /// supported reader chip.
    /// </summary>
    public class OzNfcController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "OzNFCReader_RC522.ino", "OzNFCReader_PN532.ino" };
        }

        /// <summary>
        /// Same order as Ino: the MFRC522 image goes with the RC522 sketch, the PN532 image with
        /// the PN532 sketch.
        /// </summary>
        public override string[] Wiring()
        {
            return new string[] { "NFC_MFRC522_Mega.png", "NFC_PN532_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzNfcController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560",
                                  "NFC Reader(s)"
           };
        }


    }
    #endregion

    #region OzNfcController_Help_ArduinoNano
    /// <summary>
    /// Nano variant of the Mega entry. It has the same sketches and headers, with Nano wiring
    /// images and a Nano part name.
    /// </summary>
    public class OzNfcController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "OzNFCReader_RC522.ino", "OzNFCReader_PN532.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "NFC_MFRC522_Nano.png", "NFC_PN532_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzNfcController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano",
                                  "NFC Reader(s)"
           };
        }


    }
    #endregion

    #region OzNfcController_Help_ArduinoUno
    /// <summary>
    /// Uno variant of the Mega entry. It has the same sketches and headers, with Uno wiring images
    /// and an Uno part name.
    /// </summary>
    public class OzNfcController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "OzNFCReader_RC522.ino", "OzNFCReader_PN532.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "NFC_MFRC522_Uno.png", "NFC_PN532_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzNfcController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno",
                                  "NFC Reader(s)"
           };
        }


    }
    #endregion


    #region OzNfcController_Help_OzekiMatrix
    /// <summary>
    /// Unlike the two-chip Arduino entries, the Matrix entry has a single sketch and a single
    /// wiring image. Parts names an NFC host board instead of an Arduino.
    /// </summary>
    public class OzNfcController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "OzMatrixNFCController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                "NFC_Matrix.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzNfcController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Ozeki NFC Host",
                                   "NFC Reader(s)" };
        }
    }
    #endregion

    #region OzNfcControllerHelp
    /// <summary>
    /// Help page for the NFC reader, built from the board entries and the sample device message.
    /// OzNfcReader.GetHelpGPC creates it with Device set and then calls Init.
    /// </summary>
    public class OzNfcControllerHelp : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// A new list and new board objects are built on every call. Entries appear in the order
        /// given: Mega, Nano, Uno, Matrix, Raspberry Pi.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzNfcController_Help_ArduinoMega2560(),
                new OzNfcController_Help_ArduinoNano(),
                new OzNfcController_Help_ArduinoUno(),
                new OzNfcController_Help_OzekiMatrix(),
                new OzNfcController_Help_RaspberryPI3()
            };
        }

        /// <summary>
        /// The key is a sample payload sent by the device and the value is its explanation. The
        /// sample is a card ID in hex, the same form as the idhex parameter that NfcRespReceived
        /// forwards.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            return new Dictionary<string, string>
            {
                    {  "f9c8fbfe", "Hexadecimal message received from NFC reader." }                                          
            };
        }
    }
    #endregion

    #region OzNfcController_Help_RaspberryPI3
    /// <summary>
    /// Raspberry Pi entry. Ino names Python scripts instead of sketches, and Libs names Python
    /// modules and a native library instead of Arduino headers. Scripts and wiring images are
    /// paired in RC522, PN532 order, as in the Arduino entries.
    /// </summary>
    public class OzNfcController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "RC522.OzNFCRC522Test.py", "PN532.OzPN532Test.py"   };
        }

        public override string[] Wiring()
        {
            return new string[] { "RC522.NFC_MFRC522_RPI.png",   "PN532.NFC_PN532_RPI.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "RPi.GPIO as GPIO", "pirc522", "libnfc" };
        }

        public override string[] Parts()
        {
            return new string[] { "Raspberry PI",
                                  "NFC Reader(s)"
           };
        }
        /// <summary>
        /// Adds an install note to the Pi help, with one setup script link per reader chip. The two
        /// hyperlinks are used only to render their HTML into the label text.
        /// </summary>
        public override OzGPC GetBoardHelp()
        {
            var nfc = new OzGPC_Hyperlink("../RC522/setupRC522.sh", "setup file");
            var pn532 = new OzGPC_Hyperlink("../PN532/setupPN532.sh", "setup file");
            // The label text is raw HTML: &lt; and &gt; make the literal "<module name>" show
            // inside the code tag instead of being parsed as a tag.
            var help = new OzGPC_Label(
                $@"Before running the python codes you need to install the required library's.
                                          Please download this {nfc.GetHTML(null)} for the RC522 card reader and this{pn532.GetHTML(null)} for the PN532 card reader run the script as superuser (<code>sudo ./setup&lt;module name&gt;.sh</code>).");

            help.CSS.Box.MaxWidth = "400px";
            help.CSS.Text.TextAlign = TextAlign.Justify;
            help.CSSUpdate();

            // The label is built from a string that already contains the links' markup, so the
            // link objects are not needed after GetHTML. They are disposed here, and only the
            // label is returned.
            nfc.Dispose();
            nfc = null;
            pn532.Dispose();
            pn532 = null;

            return help;
        }
    }
    #endregion

    #region OzNfcReader
    /// <summary>
    /// Serial device for an NFC card reader. Incoming PDUs go through DoDataReceived to
    /// NfcRespReceived, which logs the read and raises OnNfcChanged. The DataContract name fixes
    /// the serialized type name as "OzNfcReader" whatever the class is called.
    /// </summary>
    [OzA_Icon("NfcControllerTypeIcon.svg", CircuitSymbol = "NfcControllerCircuitSymbol.svg")]
    [OzA_NiceTypeName("NFC Reader")]
    [OzA_Description(@"NFC readers are used for reading data from RFID cards. These cards are radio frequency ID cards
                        which can send data without battery. Electricity is generated in the cards from the electromagnetic field of the NFC reader.
                        The cards can be used for authenticating persons or object.
                        You can learn more about RFID cards and NFC readers on the internet.",
                        Description100 = @"NFC readers can receive data from RFID tags which can be used for authentication.")]
    [OzA_FormHeader(DescriptionLabel = "Setup your NFC card reader device.")]
    [System.Runtime.Serialization.DataContract(Name = "OzNfcReader", Namespace = "Ozeki")]
    public class OzNfcReader : OzC_DeviceSerial, IOzHelp
    {
        #region Constants
        /// <summary>
        /// Same text as the OzA_Description attribute above. The two are separate copies, so an
        /// edit to one does not reach the other.
        /// </summary>
        public const string NFC_desc = @"NFC readers are used for reading data from RFID cards. These cards are radio frequency ID cards
                        which can send data without battery. Electricity is generated in the cards from the electromagnetic field of the NFC reader.
                        The cards can be used for authenticating persons or object.
                        You can learn more about RFID cards and NFC readers on the internet.";
        public const string NFC_desc100 = @"NFC readers can receive data from RFID tags which can be used for authentication.";
        #endregion

        /// <summary>
        /// Replaces the base default so that Config holds the NFC-specific configuration type.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzNfcControllerConfig();
        }

        /// <summary>
        /// Returns a new OzGPC_OzNfcReader for this device on each call; GetTestGPC builds the same
        /// type.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzNfcReader(this);
        }

        /// <summary>
        /// Dispatches a decoded line-protocol PDU. Only the "nfcreader" command is handled, and it
        /// returns true; any other command is logged as an error and returns false. Exceptions
        /// thrown while handling are caught, logged with the command name and reported as false
        /// instead of propagating.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                if (d.Command == "nfcreader")
                {
                    NfcRespReceived(d.Parameters);
                    return true;
                }
                else
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.Error, "NFC controller has sent an invalid command. Command: " + d.Command);
                    return false;
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "Error occurred during data switching. Command: " + d.Command + ". " + e.Message);
                return false;
            }
        }

        #region OnWelcome
        /// <summary>
        /// Welcome handling is entirely the base class's. This override adds only the attributes
        /// that document the welcome PDU and its parameters.
        /// </summary>
        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=i479ZY&type=OzNfcReader&pos=2&name=MyNfcReader&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzNfcReader")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyNfcReader")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol data)
        {
            return base.OnWelcome(data);
        }
        #endregion

        #region NfcRespReceived
        /// <summary>
        /// This event is generated every time an NFC card is swiped over the NFC reader.
        /// It forwards the hexadecimal data contained on the NFC card. Every byte represents a pair of hexadecimal numbers.
        /// </summary>
        [OzA_CommandName("NFC reader event")]
        [OzA_CommandInfo(@"This event is generated every time an NFC card is swiped over the NFC reader.
                           It forwards the hexadecimal data contained on the NFC card. Every byte represents a pair of hexadecimal numbers.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=nfcreader&idhex=F9C8FBFE&id=i479ZY&t=3")]
        [OzA_DeviceParameter_C("nfcreader", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "idhex", Type = "String", Value = "hex", Functionality = "The read ID in hexadecimal format.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void NfcRespReceived(Dictionary<string, string> parameters)
        {
            // A PDU without idhex still produces a log entry and an event, both with an empty ID.
            // For the example PDU c=nfcreader&idhex=F9C8FBFE, idhex becomes "F9C8FBFE".
            string idhex = "";
            if (parameters.ContainsKey("idhex"))
            {
                idhex = parameters["idhex"];
            }

            // The detection log entry is added before anyone is notified, so OnNfcChanged handlers
            // run after the cache already holds this read.
            DetectionLogCache.Add(new OzDetectionLog(idhex));
            CallOnNfcChanged(idhex);
        }
        #endregion

        #region OnNfcChanged
        /// <summary>
        /// Raised once per nfcreader PDU with the hex card ID. Repeat reads of the same card raise
        /// it again, since no comparison with earlier IDs is made.
        /// </summary>
        public event EventHandler<NfcChangedEventArgs> OnNfcChanged;

        /// <summary>
        /// Notifies local subscribers first. Then, only when MessagingEnabled is true, it forwards
        /// the ID to the engine. The lambda passed to Raise logs any exception it is handed, naming
        /// the OnNfcChanged event in the message.
        /// </summary>
        private void CallOnNfcChanged(string idHex)
        {
            OnNfcChanged.Raise(this,
                new NfcChangedEventArgs(idHex), exception =>
                {
                    OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnNfcChanged event.");
                });

            if (MessagingEnabled)
            {
                CallMessageEvent_OnNfcChanged(idHex);
            }
        }
        #endregion

        /// <summary>
        /// Device is assigned in the initializer before Init runs, so the help is built for this
        /// reader.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzNfcControllerHelp help = new OzNfcControllerHelp() { Device = this };
            help.Init();
            return help;
        }

        #region CallMessageEvents
        /// <summary>
        /// Out_ToEngine receives only the hex ID string, with no command or parameter names around
        /// it.
        /// </summary>
        public void CallMessageEvent_OnNfcChanged(string idhex)
        {
            Out_ToEngine(idhex);
        }
        #endregion

        /// <summary>
        /// Returns a new OzGPC_OzNfcReader on each call, the same type InitGUI builds.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzNfcReader(this);
        }
    }
    #endregion
    #endregion

    #region OPTICALGATE
    #region OzOpticalGateControllerConfig
    /// <summary>
    /// Has no settings of its own; everything comes from OzConf_DeviceSerial. The attributes supply
    /// the name, form text and icon.
    /// </summary>
    [OzA_NiceTypeName("Optical gate")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your Optical gate device.")]
    [OzA_Icon("OpticalGateControllerTypeIcon.svg")]
    public class OzOpticalGateControllerConfig : OzConf_DeviceSerial
    {
    }
    #endregion

    #region OzOpticalGateControllerEmulator
    public class OzOpticalGateControllerEmulator : DeviceEmulator
    {
        /// <summary>
        /// Only "enablepullup" and "getstate" produce a reply (their "_resp"); for any other
        /// command the emulator stays silent.
        /// </summary>
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;

            if (pdu.Command == "enablepullup" || pdu.Command == "getstate")
                Resp = OzPDULineProtocol.CreatePDU(pdu.Command + "_resp");

            if (Resp == null)
                return;

            // id, state and photo are the parameter names offered to the reply through
            // TryAddParameter, in this order.
            TryAddParameter("id");
            TryAddParameter("state");
            TryAddParameter("photo");

            SendPDU(Resp);
        }
    }
    #endregion

    #region OzOpticalGateController_Help_ArduinoMega2560
    /// <summary>
    /// Mega entry for the optical gate. The Nano, Uno and Matrix entries below name the same sketch
    /// file and the same headers.
    /// </summary>
    public class OzOpticalGateController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzOpticalGateControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                "Optical_Gate_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzOpticalGateController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Mega 2560",
                                   "Optical gate",
                                   "Resistors: 100Ω, 100kΩ"  };
        }
    }
    #endregion

    #region OzOpticalGateController_Help_ArduinoNano
    /// <summary>
    /// Differs from the Mega entry only in its wiring image and board name.
    /// </summary>
    public class OzOpticalGateController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzOpticalGateControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                "Optical_Gate_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzOpticalGateController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Nano",
                                   "Optical gate",
                                   "Resistors: 100Ω, 100kΩ"  };
        }
    }
    #endregion

    #region OzOpticalGateController_Help_ArduinoUno
    /// <summary>
    /// Differs from the Mega entry only in its wiring image and board name.
    /// </summary>
    public class OzOpticalGateController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzOpticalGateControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                "Optical_Gate_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzOpticalGateController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Uno",
                                   "Optical gate",
                                   "Resistors: 100Ω, 100kΩ"  };
        }
    }
    #endregion

    #region OzOpticalGateController_Help_OzekiMatrix
    /// <summary>
    /// Matrix entry. It shares the sketch and headers of the Arduino entries and lists an Ozeki
    /// Nano Module as its board part.
    /// </summary>
    public class OzOpticalGateController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzOpticalGateControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                ""};
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzOpticalGateController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Ozeki Nano Module",
                                    "Optical gate" };
        }
    }
    #endregion

    #region OzOpticalGateController_Help
    /// <summary>
    /// Help page for the optical gate. It lists board entries for Mega, Nano, Uno and Raspberry Pi,
    /// and the two state messages the device sends.
    /// </summary>
    public class OzOpticalGateController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzOpticalGateController_Help_ArduinoMega2560(),
                new OzOpticalGateController_Help_ArduinoNano(),
                new OzOpticalGateController_Help_ArduinoUno(),
                new OzOpticalGateController_Help_RaspberryiPI3 ()
            };
        }

        /// <summary>
        /// Sample messages from the device: "on" while the beam is blocked and "off" while it is
        /// clear.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            return new Dictionary<string, string>
            {
                    {  "on", "Shows that something is blocking the optical gate." },
                    {  "off", "Shows that nothing is blocking the optical gate." }
            };
        }
    }
    #endregion

    #region OzOpticalGateController_Help_RaspberryiPI3
    /// <summary>
    /// Raspberry Pi entry. It has a Python script instead of a sketch, Python modules as libraries,
    /// and the same resistor pair as the Arduino entries.
    /// </summary>
    public class OzOpticalGateController_Help_RaspberryiPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "RaspberryPI3.Optical_Gate_RPI.py" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                "Optical_Gate_RPI.png"};
        }

        public override string[] Libs()
        {
            return new string[] { "RPi.GPIO as GPIO",
                                  "time"};
        }

        public override string[] Parts()
        {
            return new string[] {  "Raspberry PI",
                                   "Optical gate",
                                   "Resistors: 100Ω, 100kΩ"  };
        }
    }
    #endregion

    #region OzOpticalGateController
    /// <summary>
    /// Optical gate built on OzButtonController, so its device behavior is the button controller's.
    /// This class adds only the help page, description text and icons.
    /// </summary>
    [OzA_NiceTypeName("Optical Gate")]
    [OzA_Description(Description =
                        @"Optical gates are basicly an infra LED and photo sensor facing eachother. If infrawave is sensed then the optical gate is open.
                        It is closed otherwise. If everything functions normally a closed optical gate means something is blocking the space between
                        the infra LED and photo sensor. They are widely used for counting objects.",
                        Description100 = @"Optical gates detect anything that blocks or unblocks a path. An event occurs at every detection.")]
    [OzA_Icon("OpticalGateControllerTypeIcon.svg", CircuitSymbol = "OpticalGateControllerCircuitSymbol.svg")]
    [System.Runtime.Serialization.DataContract(Name = "OzOpticalGateController", Namespace = "Ozeki")]
    public class OzOpticalGateController : OzButtonController, IOzHelp
    {
        #region Constants
        /// <summary>
        /// Same file name as the Icon attribute above. Desc and Desc100 repeat the attribute's
        /// description texts as separate copies, so edits must be made in both places.
        /// </summary>
        public const string OpticalGate_Icon = "OpticalGateControllerTypeIcon.svg";
        public const string Desc =
                        @"Optical gates are basicly an infra LED and photo sensor facing eachother. If infrawave is sensed then the optical gate is open.
                        It is closed otherwise. If everything functions normally a closed optical gate means something is blocking the space between
                        the infra LED and photo sensor. They are widely used for counting objects.";
        public const string Desc100 = @"Optical gates detect anything that blocks or unblocks a path. An event occurs at every detection.";
        #endregion
        /// <summary>
        /// Builds the optical gate help with Device set before Init, in the same way OzNfcReader
        /// does.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzOpticalGateController_Help help = new OzOpticalGateController_Help() { Device = this };
            help.Init();
            return help;
        }
    }
    #endregion
    #endregion

    #region RGBLEDCONTROLLER
    #region OzRgbLedController_Help_ArduinoMega2560
    /// <summary>
    /// RGB LED help for the Mega. The Nano, Uno and Matrix entries name the same sketch and headers
    /// and differ only in wiring image and board name.
    /// </summary>
    public class OzRgbLedController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzRGBLedController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "RGB_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRGBLedController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Mega 2560",
                                    "RGB Led",
                                    "Resistors: (2) 100Ω, (1) 220Ω" };
        }
    }
    #endregion

    #region OzRgbLedController_Help_ArduinoNano
    /// <summary>
    /// Nano variant: same sketch, headers and resistor list as the Mega entry.
    /// </summary>
    public class OzRgbLedController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzRGBLedController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "RGB_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRGBLedController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Nano",
                                  "RGB Led",
                                  "Resistors: (2) 100Ω, (1) 220Ω" };
        }
    }
    #endregion

    #region OzRgbLedController_Help_ArduinoUno
    /// <summary>
    /// Uno variant: same sketch, headers and resistor list as the Mega entry.
    /// </summary>
    public class OzRgbLedController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzRGBLedController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "RGB_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRGBLedController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Uno",
                                   "RGB Led",
                                   "Resistors: (2) 100Ω, (1) 220Ω"};
        }
    }
    #endregion

    #region OzRgbLedController_Help_OzekiMatrix
    /// <summary>
    /// Matrix entry. It lists an Arduino Mega board as its part and has its own wiring image.
    /// </summary>
    public class OzRgbLedController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "ArduinoMega2560.OzRGBLedController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] {
                "OzRGBLedController.png"};
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzRGBLedController.h" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Arduino Mega Board",
                                   "RGB Led", 
                                   "Resistors: (2) 100Ω, (1) 220Ω"};
        }
    }
    #endregion

    #region OzRgbLedControllerHelp
    /// <summary>
    /// RGB help page. It lists board entries for Mega, Nano, Uno and Raspberry Pi, and sample
    /// messages sent to the device instead of from it.
    /// </summary>
    public class OzRgbLedControllerHelp : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzRgbLedController_Help_ArduinoMega2560(),
                new OzRgbLedController_Help_ArduinoNano(),
                new OzRgbLedController_Help_ArduinoUno(),
                new OzRgbLedController_Help_RaspberryPI3()
            };
        }

        /// <summary>
        /// Keys are sample payloads sent to the device: on/off, decimal R,G,B triplets such as
        /// 128,40,0 with each value 0–255, hex codes with or without a leading #, or a color name.
        /// The values explain each key.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            return new Dictionary<string, string>
            {
                    {  "on", "Turns the led(s) on." },
                    {  "off", "Turns the led(s) off." },
                    {  "128,40,0", "RGB color codes in decimal. You can specify the colors of each LED in a 0 to 255 decimal number." },
                    {  "#A0CE00", "RGB color codes in hexadecimal. You can specify the colors of each LED in hexadecimal numbers." },
                    {  "A0CE00", "RGB color codes in hexadecimal. You can specify the colors of each LED in hexadecimal numbers without #." },
                    {  "color name", "The character string of the color you would like the RGB LED to glow in. For example: purple" }

            };
        }
    }
    #endregion

    #region OzRgbLedController_Help_RaspberryPI3
    /// <summary>
    /// Raspberry Pi entry. It has one Python script and only the GPIO module as a library.
    /// </summary>
    public class OzRgbLedController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "RaspberryPI3.RGB_RPI.py" };
        }

        public override string[] Wiring()
        {
            return new string[] { "RGB_RPI.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "RPi.GPIO as GPIO" };
        }

        public override string[] Parts()
        {
            return new string[] {  "Raspberry PI",
                                  "RGB Led",
                                  "Resistors: (2) 100Ω, (1) 220Ω" };
        }
    }
    #endregion


    #region OzRgbLedControllerConfig
    /// <summary>
    /// No settings beyond OzConf_DeviceSerial. The attributes supply the name, form text and icon.
    /// </summary>
    [OzA_NiceTypeName("RGB LED controller")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your RGB LED device.")]
    [OzA_Icon("RgbLedControllerTypeIcon.svg")]
    public class OzRgbLedControllerConfig : OzConf_DeviceSerial
    {
    }
    #endregion

    #region OzRgbLedControllerEmulator
    /// <summary>
    /// Emulated RGB LED. It replies to setswitch and setrgbled with the matching "_resp" PDU; the
    /// switch sets no reply for other commands.
    /// </summary>
    public class OzRgbLedControllerEmulator : DeviceEmulator
    {
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            Pdu = pdu;

            switch (pdu.Command)
            {
                case "setswitch":
                    Resp = OzPDULineProtocol.CreatePDU("setswitch_resp");
                    break;

                case "setrgbled":
                    Resp = OzPDULineProtocol.CreatePDU("setrgbled_resp");
                    break;
            }

            if (Resp == null)
                return;

            // One list of names is offered to the reply for both commands: state, id, pwm, t and
            // the three channel values.
            TryAddParameter("state");
            TryAddParameter("id");
            TryAddParameter("pwm");
            TryAddParameter("t");
            TryAddParameter("red");
            TryAddParameter("green");
            TryAddParameter("blue");

            SendPDU(Resp);
        }
    }
    #endregion

    #region OzGPC_OzRgbLedController
    /// <summary>
    /// Test panel for the RGB LED controller. The On and Off buttons send a switch command at once,
    /// while luminance and color are sent only when Set is clicked. The channel pickers and the
    /// color picker mirror each other: changing a channel recomputes the color, and picking a color
    /// rewrites the channels and resets luminance to 100%.
    /// </summary>
    public class OzGPC_OzRgbLedController : OzGPC_Device
    {
        /// <summary>
        /// The constructor accepts only an OzRgbLedController and passes it to base. This cast
        /// relies on ControlledDevice being that instance.
        /// </summary>
        private OzRgbLedController MyDevice => (OzRgbLedController)ControlledDevice;

        public OzGPC_OzRgbLedController(OzRgbLedController rgbLedControllerInstance) : base(rgbLedControllerInstance)
        {
        }

        #region Members

        /// <summary>
        /// These control fields stay null until GetTestGPC builds them. Dispose checks each one for
        /// null before detaching its handler.
        /// </summary>
        private OzGPC_Button _btOn;

        private OzGPC_Button _btOff;

        private OzGPC_NumberPickerDouble _npLuminance;

        private OzGPC_Label _lbState;

        private OzGPC_NumberPickerDouble _npRed;

        private OzGPC_NumberPickerDouble _npGreen;

        private OzGPC_NumberPickerDouble _npBlue;

        private OzGPC_ColorPicker _cpColor;

        private OzGPC_Button _btSet;

        #endregion
        /// <summary>
        /// Holds the whole control list. GetTestGPC wraps it in an outer list together with the
        /// Response label.
        /// </summary>
        private OzGPC_Container controlContainer;

        /// <summary>
        /// Builds one labelled channel picker with range 0–255. color is passed by ref so the
        /// caller's field (_npRed, _npGreen or _npBlue) receives the new picker; without ref, those
        /// fields stay null and ChangeColor and the color-picker handler would fail on them. The
        /// picker id is the label in lowercase, so "Red" gives "red".
        /// </summary>
        private OzGPC listColorItem(string colorName,ref OzGPC_NumberPickerDouble color, EventHandler<OzAjaxUpdateArgs_WithItemT<double>> eventHandler)
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";
          
            color = new OzGPC_NumberPickerDouble(colorName.ToLower(), DefaultValue:0, Minimum:0, Maximum:255);
            color.OnInputValueChanged += eventHandler;
            // Labels get a fixed 100px width so the pickers in all rows line up.
            l.Add(new OzGPC_Label(colorName + ": "), "100px", "auto");
            l.Add(color);
            return l;
        }

        private OzGPC listOnOff()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            // Handlers are attached through the fields so that Dispose can detach the same
            // delegates later.
            _btOn = new OzGPC_Button("On");
            _btOn.JS.OnClick += btOn_OnClick;
            _btOff = new OzGPC_Button("Off");
            _btOff.JS.OnClick += btOff_OnClick;

            l.Add(_btOn);
            l.Add(_btOff);
            return l;
        }

        private OzGPC listState()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            _lbState = new OzGPC_Label("-");
            l.Add(new OzGPC_Label("State: "));
            l.Add(_lbState);
            return l;
        }

        private OzGPC listLuminance()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";
          
            // Luminance is a percentage from 0 to 100, starting at 100. It has no change handler,
            // so it is read only when Set is clicked.
            _npLuminance = new OzGPC_NumberPickerDouble("luminance", DefaultValue:100, Minimum:0, Maximum:100);
            l.Add(new OzGPC_Label("Luminance (%): "), "100px", "auto");
            l.Add(_npLuminance);
            return l;
        }
        

        private OzGPC listColor()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.ItemDistance = "5px";

            // Picking a color here triggers _cpColor_InputValueChange, which rewrites the three
            // channel pickers.
            _cpColor = new OzGPC_ColorPicker("color");
            _cpColor.OnInputValueChanged += _cpColor_InputValueChange;
            l.Add(new OzGPC_Label("Color: "), "100px", "auto");
            l.Add(_cpColor);
            return l;
        }
        /// <summary>
        /// Each call creates new controls and reassigns all the fields, so the handlers and Dispose
        /// refer to the controls of the latest panel. The rows are, in order: On/Off, state,
        /// luminance, red, green, blue, color and the Set button.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            controlContainer = new OzGPC_Container();

            _btSet = new OzGPC_Button("Set");
            _btSet.JS.OnClick += _btSet_OnClick;

            OzGPC_List l = new OzGPC_List();
            l.ItemDistance = "10px";

            l.Add(listOnOff());
            l.Add(listState());
            l.Add(listLuminance());
            l.Add(listColorItem("Red", ref _npRed, _npColor_InputValueChange));
            l.Add(listColorItem("Green", ref _npGreen, _npColor_InputValueChange));
            l.Add(listColorItem("Blue", ref _npBlue, _npColor_InputValueChange));
            l.Add(listColor());
            l.Add(_btSet);

            controlContainer.Content = l;

            OzGPC_List lst = new OzGPC_List();
            lst.Add(controlContainer);
            lst.Add(new OzGPC_Label("Response: "));
 
            return lst;
        }

        /// <summary>
        /// Shared by all three channel pickers. The event's own value is ignored because
        /// ChangeColor reads all three pickers.
        /// </summary>
        private void _npColor_InputValueChange(object sender, OzAjaxUpdateArgs_WithItemT<double> e)
        {
            ChangeColor();
        }

        /// <summary>
        /// Combines the three channel values into one color. Convert.ToByte rounds to the nearest
        /// whole number, with halves going to the even value, and throws OverflowException outside
        /// 0–255, the range the pickers are created with. For example, channels 127.6, 40 and 0
        /// give the color 128, 40, 0.
        /// </summary>
        private void ChangeColor()
        {
            double red = _npRed.Value;
            double green = _npGreen.Value;
            double blue = _npBlue.Value;

            var actualColor = OzColor.FromArgb((int)Convert.ToByte(red), (int)Convert.ToByte(green), (int)Convert.ToByte(blue));
            _cpColor.Value = actualColor;
            _cpColor.Refresh();
        }
  
        /// <summary>
        /// Copies the picked color's R, G and B into the channel pickers and resets luminance to
        /// 100. A picked color is therefore sent at full brightness unless luminance is changed
        /// again before Set.
        /// </summary>
        private void _cpColor_InputValueChange(object sender, OzAjaxUpdateArgs_WithItemT<OzColor> e)
        {
            _npRed.Value = e.Item.R;
            _npRed.Refresh();
            _npGreen.Value = e.Item.G;
            _npGreen.Refresh();
            _npBlue.Value = e.Item.B;
            _npBlue.Refresh();
            _npLuminance.Value = 100;
            _npLuminance.Refresh();
        }

        /// <summary>
        /// Sends luminance first, then the RGB triplet. The (int) casts drop any fraction, so a
        /// channel value of 127.6 is sent as 127.
        /// </summary>
        private void _btSet_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            MyDevice.SetLuminance((int)_npLuminance.Value);
            MyDevice.SetRgb((int)_npRed.Value, (int)_npGreen.Value, (int)_npBlue.Value);
        }

        /// <summary>
        /// Sends only the switch command through SendSwitchOnOff, with no luminance or color
        /// values.
        /// </summary>
        private void btOff_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            MyDevice.SendSwitchOnOff(false);
        }

        private void btOn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            MyDevice.SendSwitchOnOff(true);
        }

        /// <summary>
        /// Checks IsDisposed both before and inside the SYNC lock, so two concurrent calls cannot
        /// both detach handlers and dispose. Each handler is removed only if its control was built,
        /// since GetTestGPC may never have run. base.Dispose is called last, still inside the lock.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_btOn != null)
                    _btOn.JS.OnClick -= btOn_OnClick;

                if (_btOff != null)
                    _btOff.JS.OnClick -= btOff_OnClick;

                if (_npRed != null)
                    _npRed.OnInputValueChanged -= _npColor_InputValueChange;

                if (_npGreen != null)
                    _npGreen.OnInputValueChanged -= _npColor_InputValueChange;

                if (_npBlue != null)
                    _npBlue.OnInputValueChanged -= _npColor_InputValueChange;

                if (_cpColor != null)
                    _cpColor.OnInputValueChanged -= _cpColor_InputValueChange;

                if (_btSet != null)
                    _btSet.JS.OnClick -= _btSet_OnClick;

                base.Dispose();
            }
        }
    }
    #endregion
    #endregion
}
