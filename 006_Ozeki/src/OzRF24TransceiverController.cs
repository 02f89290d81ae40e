/*
 * Connects two kinds of serial-attached radio transceiver, a 2.4 GHz one and a 433 MHz one, to the
 * messaging engine, and supplies their configuration types, per-board help pages and, for the 2.4
 * GHz device, an interactive test panel. Outgoing text reaches a device through In or a direct
 * Send/SendID call, which wraps it in a line-protocol PDU and queues it with AppendToCommandQ.
 * Incoming PDUs are dispatched in DoDataReceived by their command string to handlers that check
 * for the text parameter, raise a .NET event, add a detection-log entry and, only while
 * MessagingEnabled is true, pass the text to the engine through Out_ToEngine. The test panel
 * subscribes to the device events in its constructor and must be disposed to remove those
 * subscriptions. An emulator answers the 433 MHz commands with response PDUs so the protocol can
 * run without hardware.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings type for the 2.4 GHz device; it adds no members, so all settings come from
    /// OzConf_DeviceSerial, and the attributes supply only the display name, form header text and
    /// icon.
    /// </summary>
    [OzA_NiceTypeName("2.4 GHz Transceiver")]
    [OzA_FormHeader(DescriptionLabel = "Here you can configure the settings of your 2.4 GHz Transceiver device.")]
    [OzA_Icon("433MhzTransceiverTypeIcon.svg")]
    public class OzRF24TransceiverConfig : OzConf_DeviceSerial
    {
    }

    /// <summary>
    /// Test panel for a 2.4 GHz transceiver: it lets the user type a message and send it, and it
    /// appends a line to the event output for each received message and each send confirmation.
    /// </summary>
    public class OzGPC_OzRF24Transceiver_Test : OzGPC_Device
    {
        /// <summary>
        /// These controls are created only when GetTestGPC runs, so they stay null until the panel
        /// has been built.
        /// </summary>
        OzGPC_List _mainList;
        OzGPC_TextBox _tbMessage;
        OzGPC_Button _buttonSendMessage;

        /// <summary>
        /// Hides the base property with a typed view; the as-cast yields null if the base device is
        /// not an OzRF24Transceiver, which is why Dispose checks for null.
        /// </summary>
        public new OzRF24Transceiver ControlledDevice
        {
            get { return base.ControlledDevice as OzRF24Transceiver; }
        }

        public OzGPC_OzRF24Transceiver_Test(OzRF24Transceiver transceiverControllerInstance)
            : base(transceiverControllerInstance)
        {
            // The constructor dereferences ControlledDevice directly, so the device passed in must
            // be non-null; these two subscriptions live until Dispose removes them.
            ControlledDevice.OnMessageReceived += new EventHandler<OzRF24TransceiverArgs>(RF24_MessageReceived);
            ControlledDevice.OnSendResponse += new EventHandler<OzRF24TransceiverArgs>(RF24_SendResponse);
        }

        /// <summary>
        /// Builds the panel layout: an instruction label, then a row with a label, the text box and
        /// the send button, then a "Response" section title. Each call creates new controls and
        /// overwrites the fields, so the fields always refer to the most recently built panel.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            _tbMessage = new OzGPC_TextBox();

            _buttonSendMessage = new OzGPC_Button("Send message");
            // The click handler is attached here and removed in Dispose, which is the only place
            // the button's subscription is undone.
            _buttonSendMessage.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(Send_JS_OnClick);

            // The inner list lays its three items out as one unordered row with centred alignment;
            // CSSUpdate is called after the style change and before items are added.
            var tableMessage = new OzGPC_List();
            tableMessage.Orientation = OzListItemType.Unordered;
            tableMessage.CSS.Box.AlignItems = BoxAlignItems.center;
            tableMessage.CSSUpdate();
            tableMessage.AddItems(new OzGPC_Label("Message: "), _tbMessage, _buttonSendMessage);

            _mainList = new OzGPC_List();
            _mainList.Add(new OzGPC_Label("Write any text message"));
            _mainList.AddItems(tableMessage, new OzGPC_SectionTitle("Response"));

            return _mainList;
        }

        /// <summary>
        /// Reads the current text box value when the button is clicked and hands it to the device,
        /// which queues a "send" PDU; _tbMessage is set by GetTestGPC, so a click can only come
        /// from a panel that method built.
        /// </summary>
        void Send_JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var reFormat = _tbMessage.Value;

            // Null or empty input is dropped silently, so an empty message is never queued to the
            // device.
            if (String.IsNullOrEmpty(reFormat))
            {
                return;
            }

            ControlledDevice.Send(reFormat);
        }

        /// <summary>
        /// Runs on the device's OnMessageReceived event; for a "received" PDU with text "Hi" the
        /// output gains "Message received: Hi".
        /// </summary>
        void RF24_MessageReceived(object sender, OzRF24TransceiverArgs e)
        {
            AppendEvent("Message received: " + e.Message);
        }

        /// <summary>
        /// Runs on the device's OnSendResponse event, which fires when the microcontroller confirms
        /// a transmission with a "send_resp" PDU.
        /// </summary>
        void RF24_SendResponse(object sender, OzRF24TransceiverArgs e)
        {
            AppendEvent("Message sent: " + e.Message);
        }

        /// <summary>
        /// Double-checked locking: the first IsDisposed test avoids taking the lock in the common
        /// case, and the second, inside the lock on SYNC, stops two threads from both unsubscribing
        /// and disposing.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (ControlledDevice != null)
                {
                    // Removing with a newly created delegate works because C# delegate equality
                    // compares the target object and the method, not the delegate instance.
                    ControlledDevice.OnMessageReceived -= new EventHandler<OzRF24TransceiverArgs>(RF24_MessageReceived);
                    ControlledDevice.OnSendResponse -= new EventHandler<OzRF24TransceiverArgs>(RF24_SendResponse);
                }

                if (_buttonSendMessage != null)
                {
                    // The button is unsubscribed before being disposed and is then set to null, so
                    // a repeated clean-up path skips this block.
                    _buttonSendMessage.JS.OnClick -= new EventHandler<OzAjaxUpdateArgs>(Send_JS_OnClick);
                    _buttonSendMessage.Dispose();
                    _buttonSendMessage = null;
                }

                // Base disposal runs last and inside the lock, after this class has detached its
                // own handlers.
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Help data for one board: Ino, Wiring, Libs and Parts each return a fixed array of file or
    /// part names shown on the help page; the Nano and Uno classes below follow the same pattern
    /// with their own wiring image and board name.
    /// </summary>
    public class OzRF24Transceiver_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override String[] Ino()
        {
            return new String[] { "OzRF24_Transceiver.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF24_Mega.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "OzRF24Transceiver.h" };
        }

        public override String[] Parts()
        {
            return new String[] { "Arduino Mega 2560",
                    "NRF24L01",
                    "NRF24L01 Adapter Module Board",
                    "Voltage Regulator Module for 5V to 3.3V Conversion"};
        }
    }

    public class OzRF24Transceiver_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override String[] Ino()
        {
            return new String[] { "OzRF24_Transceiver.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF24_Nano.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "OzRF24Transceiver.h" };
        }

        public override String[] Parts()
        {
            return new String[] { "Arduino Nano",
                    "NRF24L01",
                    "NRF24L01 Adapter Module Board",
                    "Voltage Regulator Module for 5V to 3.3V Conversion"};
        }
    }

    public class OzRF24Transceiver_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override String[] Ino()
        {
            return new String[] { "OzRF24_Transceiver.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF24_Uno.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "OzRF24Transceiver.h" };
        }

        public override String[] Parts()
        {
            return new String[] { "Arduino Uno",
                    "NRF24L01",
                    "NRF24L01 Adapter Module Board",
                    "Voltage Regulator Module for 5V to 3.3V Conversion"};
        }
    }

    /// <summary>
    /// Help page for the 2.4 GHz device; getBoards lists the boards offered, in the order Mega
    /// 2560, Nano, Uno.
    /// </summary>
    public class OzRF24Transceiver_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>() {
                new OzRF24Transceiver_Help_ArduinoMega2560(),
                new OzRF24Transceiver_Help_ArduinoNano(),
                new OzRF24Transceiver_Help_ArduinoUno() };
        }

        /// <summary>
        /// Each entry maps an example message text to its explanation; the outgoing example may be
        /// any string, since In forwards text to Send unchanged.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            var dict = new Dictionary<string, string>();
            dict.Add(
                "Hello World!",
                "Message to be sent. Any string will be broadcasted to the 2.4 GHz frequency." );
            return dict;
        }

        /// <summary>
        /// Example of text the device reports after receiving over the air; it reaches the engine
        /// as the "text" parameter of a "received" PDU.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            var dict = new Dictionary<string, string>();
            dict.Add(
                "Hello World!",
                "Message received on the 2.4 GHz frequency.");
            return dict;
        }
    }

    /// <summary>
    /// Device driver for the 2.4 GHz transceiver over a serial link: it turns engine messages into
    /// "send" PDUs and turns "send_resp" and "received" PDUs into events, detection-log entries and
    /// engine messages.
    /// </summary>
    [OzA_NiceTypeName("RF 2.4 GHz Transceiver")]
    [OzA_Icon("OzRF24TransceiverTypeIcon.svg", CircuitSymbol = "433MhzTransceiverCircuitSymbol.svg")]
    [OzA_Description(RF_desc,
        Description100 = RF_desc100)]
    [DataContract(Name = "OzRF24Transceiver", Namespace = "Ozeki")]
    public class OzRF24Transceiver : OzC_DeviceSerial, IOzHelp
    {
        public const string Transceiver_icon = "OzRF24TransceiverTypeIcon.svg";
        /// <summary>
        /// These descriptions must be const because they are passed as attribute arguments, which
        /// C# only accepts as compile-time constants.
        /// </summary>
        public const string RF_desc =
            @"RF 2.4 GHz Transceivers are capable to transmit or receive radio frequency signals.
            The NRF24L01 transceiver IC is a stable choice for 2.4 GHz communication
            thanks to it's reliable architecture and CRC function.
            You simply need to wire the IC board to your microcontroller as you can see on the wiring diagram.
            The transceiver board communicates with the microcontroller using SPI.
            Wireless communication can be established between two microcontrollers by loading the code to both of them.";
        public const string RF_desc100 =
            "Transmit or receive 2.4 GHz RF signals between Ozeki devices using 2.4 GHz Transceivers.";
        /// <summary>
        /// InitGUI and GetTestGPC each return a new test panel bound to this device, so every call
        /// adds another pair of event subscriptions until that panel is disposed.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzRF24Transceiver_Test(this);
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzRF24TransceiverConfig();
        }

        /// <summary>
        /// Returns true only for the two commands handled here, "send_resp" and "received"; every
        /// other command yields false.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            switch (d.Command)
            {
                // A send response first signals that the device is ready and then processes the
                // echoed text, so readiness is reported even when the text parameter turns out to
                // be missing.
                case "send_resp": CallOnDeviceReady(); Send_Resp(d); return true;
                case "received": OnReceivedMessage(d); return true;
            }
            return false;
        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n" +
                                                            "                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("// The NRF24L01 IC can either be a sender or receiver:<br/><br/>\r\n" +
                        "                        // sender device sends welcome message if created in main code (.ino)<br/>\r\n" +
                        "                        c=welcome&id=tsCbNw&type=OzRF24Transceiver&pos=1&name=MyRF24Sender&t=2<br/>\r\n" +
                        "                        // receiver device sends welcome message if created in main code (.ino)<br/>\r\n" +
                        "                        c=welcome&id=tsCbNw&type=OzRF24Transceiver&pos=2&name=MyRF24Receiver&t=3"
        )]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("OzRF24Transceiver")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyRF24Sender")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // Only delegates to the base class; the override exists to carry the attributes that
            // document the welcome message format.
            return base.OnWelcome(d);
        }

        [OzA_CommandName("'send' command")]
        [OzA_CommandInfo("(Only if you use it as a transmitter. It is not used in other cases.)")]
        [OzA_CommandInfo("This command sends any text through the 2.4 GHz antenna.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=send&text=Hellow world!&id=tsCbNw&t=0")]
        [OzA_DeviceParameter_C("send")]
        [OzA_DeviceParameter(Parameter = "text", Type = "String", Value = "Any string", Functionality = "The text that needs to be transmitted.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Send(string str)
        {
            // Builds a PDU with command "send" and the text as its "text" parameter; Send("Hi")
            // queues a PDU carrying c=send and text=Hi, as in the attribute example.
            var d = new OzPDULineProtocol();
            d.Command = "send";
            d.Parameters.Add("text", str);
            // The PDU is only queued here; confirmation arrives later as a "send_resp" PDU handled
            // by Send_Resp.
            AppendToCommandQ(d);
        }

        [OzA_CommandName("Response")]
        [OzA_CommandInfo("(Only if you use it as a transmitter. It is not used in other cases.)")]
        [OzA_CommandInfo("After the radiosignal has been transmitted by the microcontroller it will send this response to your computer.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=send_resp&text=Hello world!&id=tsCbNw&t=4")]
        [OzA_DeviceParameter_C("send_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "text", Type = "String", Value = "Any string", Functionality = "The text that was transmitted by the 2.4 GHz antenna. In case you use a receiver, this parameter is left empty.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void Send_Resp(OzPDULineProtocol d)
        {
            // Without a "text" parameter nothing is raised or recorded; only an error is logged.
            if (d.Parameters.ContainsKey("text"))
            {
                var message = d.Parameters["text"];
                CallOnSendResponse(message);
                // The event and engine forwarding happen in CallOnSendResponse before this log
                // entry is added.
                DetectionLogCache.Add(new OzDetectionLog("Message sent: " + message));
            }
            else
                OzLogger.Log(OzHW.LogSource, LogLevel.Error,
                    "2.4 GHz transceiver has sent a 'send' command without the mandatory parameter 'text'");
        }

        [OzA_CommandName("'received' event")]
        [OzA_CommandInfo("(Only if you use it as a receiver. It is not used in other cases.)")]
        [OzA_CommandInfo("This event is called every time a text message is received.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=received&text=Hello world!&id=tsCbNw&t=5")]
        [OzA_DeviceParameter_C("received", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "text", Type = "String", Value = "Any string", Functionality = "The text received by the RF 2,4 GHz receiver.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void OnReceivedMessage(OzPDULineProtocol d)
        {
            // Example trace: the PDU c=received&text=Hello world!&id=tsCbNw&t=5 arrives through
            // DoDataReceived, "Hello world!" is raised on OnMessageReceived, logged as "Message
            // received: Hello world!", and sent to the engine if messaging is enabled.
            if (d.Parameters.ContainsKey("text"))
            {
                var message = d.Parameters["text"];
                CallOnMessageReceived(message);
                DetectionLogCache.Add(new OzDetectionLog("Message received: " + message));
            }
            else
                OzLogger.Log(OzHW.LogSource, LogLevel.Error,
                    "2.4 GHz transceiver sent a 'received' event without the mandatory parameter 'text'");
        }

        /// <summary>
        /// Raised from the serial data path, so subscribers such as the test panel run on whatever
        /// thread delivers device data.
        /// </summary>
        public event EventHandler<OzRF24TransceiverArgs> OnMessageReceived;
        public event EventHandler<OzRF24TransceiverArgs> OnSendResponse;

        private void CallOnMessageReceived(string message)
        {
            // Raise gets a callback that logs any exception it reports, so a failing subscriber is
            // recorded in the log; the engine forwarding below follows the event.
            OnMessageReceived.Raise(this, new OzRF24TransceiverArgs(message),
                    exception => OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnMessageReceived event."));

            // The event is raised regardless, but the text reaches the engine only while
            // MessagingEnabled is true.
            if (MessagingEnabled)
                CallMessageEvent_OnMessageReceived(message);
        }

        private void CallOnSendResponse(string message)
        {
            // Same pattern as CallOnMessageReceived: event first, with logged exceptions, then
            // optional forwarding to the engine.
            OnSendResponse.Raise(this, new OzRF24TransceiverArgs(message),
                    exception => OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnSendResponse event."));

            if (MessagingEnabled)
                CallMessageEvent_SendResp(message);
        }

        public override OzGPC GetHelpGPC()
        {
            // A new help object is built on each call, with the device attached before Init runs.
            var p = new OzRF24Transceiver_Help();
            p.Device = this;
            p.Init();
            return p;
        }

        /// <summary>
        /// Adds nothing to the base initialisation.
        /// </summary>
        protected override void init()
        {
            base.init();
        }


        /// <summary>
        /// Both received texts and send confirmations go to the engine through the same
        /// Out_ToEngine call, so the engine gets the bare text without its origin.
        /// </summary>
        void CallMessageEvent_OnMessageReceived(string message)
        {
            Out_ToEngine(message);
        }

        void CallMessageEvent_SendResp(string message)
        {
            Out_ToEngine(message);
        }

        /// <summary>
        /// Takes the text of a message routed from the engine and queues it for transmission
        /// without any format check, then returns whatever the base In returns; the send is queued
        /// before the base call.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask routedEnv)
        {
            string messageToSend = routedEnv.Message.Text;
            Send(messageToSend);
            return base.In(routedEnv);
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzRF24Transceiver_Test(this);
        }
    }

    /// <summary>
    /// Settings type for the 433 MHz device; like the 2.4 GHz one it adds no members beyond
    /// OzConf_DeviceSerial.
    /// </summary>
    [OzA_NiceTypeName("433 Mhz Transceiver")]
    [OzA_FormHeader(DescriptionLabel = "Configure the settings of your 433 Mhz Transceiver device.")]
    [OzA_Icon("433MhzTransceiverTypeIcon.svg")]
    public class Oz433MhzTransceiverConfig : OzConf_DeviceSerial
    {
    }

    public class Oz433MhzTransceiverEmulator : DeviceEmulator
    {
        public Oz433MhzTransceiverEmulator()
            : base()
        {
        }

        /// <summary>
        /// Example: c=sendid&amp;value=55j71a6&amp;t=0&amp;id=i479ZY yields a "sendid_resp" PDU;
        /// "sendbin" yields "sendbin_resp".
        /// </summary>
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            // The incoming PDU is kept in Pdu before the reply is built.
            Pdu = pdu;

            switch (pdu.Command)
            {
                case "sendid":
                    Resp = OzPDULineProtocol.CreatePDU("sendid_resp");
                    break;
                case "sendbin":
                    Resp = OzPDULineProtocol.CreatePDU("sendbin_resp");
                    break;
            }

            // Resp is assigned only in the two switch cases, and nothing is sent when it is null.
            if (Resp == null)
                return;

            // The sent value, the id and t are copied before the reply goes out.
            TryAddParameter("value");
            TryAddParameter("id");
            TryAddParameter("t");
            SendPDU(Resp);
        }
    }

    /// <summary>
    /// Event arguments carrying one SirenState; the value is set once in the constructor and is
    /// read-only to other classes.
    /// </summary>
    public class SirenStateChangedArgs : EventArgs
    {
        public SirenState State { get; private set; }
        public SirenStateChangedArgs(SirenState state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Help data for the 433 MHz device on a Mega 2560; the Libs array also carries a note about
    /// the interrupt pins the receiver must use on this board.
    /// </summary>
    public class Oz433MhzTransceiver_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override String[] Ino()
        {
            return new String[] { "Oz433Mhz.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF_Mega.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "Oz433MhzTransceiverController.h",
                    "Note: the receiver pin, must be on an interrupt pin. On Arduino Mega 2560 they are 2, 3, 18, 19, 20 and 21" };
        }

        public override String[] Parts()
        {
            return new String[] { "Arduino Mega 2560",
                    "433MHz Receiver",
                    "433MHz Transmitter"};
        }
    }

    /// <summary>
    /// Nano help data; its Libs note lists interrupt pins 2 and 3, shared with the Uno entry below.
    /// </summary>
    public class Oz433MhzTransceiver_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override String[] Ino()
        {
            return new String[] { "ArduinoMega2560.Oz433Mhz.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF_Nano.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "Oz433MhzTransceiverController.h",
                    "Note: the receiver pin, must be on an interrupt pin. On Arduino Nano and Uno they are 2 and 3." };
        }

        public override String[] Parts()
        {
            return new String[] { "Arduino Nano",
                    "433MHz Receiver",
                    "433MHz Transmitter"};
        }
    }

    public class Oz433MhzTransceiver_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override String[] Ino()
        {
            return new String[] { "ArduinoMega2560.Oz433Mhz.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF_Uno.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "Oz433MhzTransceiverController.h",
                    "Note: the receiver pin, must be on an interrupt pin. On Arduino Nano and Uno they are 2 and 3." };
        }

        public override String[] Parts()
        {
            return new String[] { "Arduino Uno",
                    "433MHz Receiver",
                    "433MHz Transmitter"};
        }
    }

    /// <summary>
    /// Help page for the 433 MHz device; getBoards offers five boards: Mega 2560, Nano, Uno, the
    /// Ozeki matrix board and Raspberry Pi 3.
    /// </summary>
    public class Oz433MhzTransceiver_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>() {
                new Oz433MhzTransceiver_Help_ArduinoMega2560(),
                new Oz433MhzTransceiver_Help_ArduinoNano(),
                new Oz433MhzTransceiver_Help_ArduinoUno(),
                new Oz433MhzTransceiver_Help_OzekiMatrix(),
                new Oz433MhzTransceiver_Help_RaspberryPI3() };
        }

        /// <summary>
        /// The example "01_40_90552354117" follows the two-digit, underscore, two-digit,
        /// underscore, digits shape that handle_Id requires before sending.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            var dict = new Dictionary<string, string>();
            dict.Add(
                "01_40_90552354117",
                "40 bit message using the RCSwitch protocol 1." );
            return dict;
        }

        /// <summary>
        /// Incoming example in the same three-part form, which the explanation text breaks into
        /// protocol, bit length and value.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            var dict = new Dictionary<string, string>();
            dict.Add(
                "01_40_90552354117",
                "Message received. This ID consists of 3 parts. 01 is the protocol, 40 is the bit length, 90552354117 is the decimal number representing the bits " );
            return dict;
        }
    }

    /// <summary>
    /// Help data for the Ozeki matrix board, with its own wiring image and parts list.
    /// </summary>
    class Oz433MhzTransceiver_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override String[] Ino()
        {
            return new String[] { "Oz433Mhz.ino" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF_Matrix.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "OzIDManager.h",
                    "Oz433MhzTransceiverController.h" };
        }

        public override String[] Parts()
        {
            return new String[] { "Ozeki 433Mhz RF Module",
                    "433MHz Receiver",
                    "433MHz Transmitter"};
        }
    }

    /// <summary>
    /// Raspberry Pi help data: Ino lists two Python scripts instead of an Arduino sketch, and Libs
    /// names the Python GPIO import.
    /// </summary>
    public class Oz433MhzTransceiver_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override String[] Ino()
        {
            return new String[] { "receive.py", "send.py" };
        }

        public override String[] Wiring()
        {
            return new String[] { "RF_RPI.png" };
        }

        public override String[] Libs()
        {
            return new String[] { "RPi.GPIO as GPIO" };
        }

        public override String[] Parts()
        {
            return new String[] { "Raspberry PI",
                    "433MHz Receiver",
                    "433MHz Transmitter",
                    "Logic Level Converter"};
        }

        /// <summary>
        /// Builds a label that tells the user to download and run a setup script before using the
        /// Python code, with the download link placed inline.
        /// </summary>
        public override OzGPC GetBoardHelp()
        {
            // The hyperlink is only used to produce HTML that is concatenated into the label text;
            // it is never added to the page itself.
            var txt = new OzGPC_Hyperlink("/setup.sh", "setup file");
            var p = new OzGPC_Label("Before running the python codes you need to install the required library's.\r\n" +
                                          "                                          Please download this " + txt.GetHTML(null) +
                                          "and run the script as superuser (<code>sudo ./setup.sh</code>).");
            // The label is limited to 400 px wide and centred; CSSUpdate applies these style
            // changes.
            p.CSS.Box.MaxWidth = "400px";
            p.CSS.Text.TextAlign = TextAlign.center;
            p.CSSUpdate();
            // The hyperlink is disposed once its HTML has been copied into the label, since only
            // that string is kept.
            txt.Dispose();
            txt = null;
            return p;
        }
    }

    /// <summary>
    /// Device driver for the 433 MHz transceiver: it queues "sendid" PDUs for engine messages that
    /// match the ID pattern, and it turns "onreceivedid" PDUs into events, detection-log entries
    /// and engine messages.
    /// </summary>
    [OzA_NiceTypeName("RF 433 MHz Transceiver")]
    [OzA_Icon("433MhzTransceiverTypeIcon.svg", CircuitSymbol = "433MhzTransceiverCircuitSymbol.svg")]
    [OzA_Description(RF_desc,
        Description100 = RF_desc100)]
    [DataContract(Name = "Oz433MhzTransceiver", Namespace = "Ozeki")]
    public class Oz433MhzTransceiver : OzC_DeviceSerial, IOzAlarmSource, IOzHelp
    {
        public const string Transceiver_icon = "433MhzTransceiverTypeIcon.svg";
        /// <summary>
        /// Const for the same reason as in the 2.4 GHz class: attribute arguments must be
        /// compile-time constants.
        /// </summary>
        public const string RF_desc =
        @"The sensor allows you to send and receive messages over the 433MHz Radio Frequency Transceivers can transmit or receive radio signals.
                        You can wirelessly control electronic components with radio signals,
                        or get data from sensors. Control your electronic components by sending commands in binary numbers 
                        (ones and zeros). Find out the exact commands by reading the datasheet of the controllable device.
                        If the commands you find in your device's datasheet are not binary, you can use online converters
                        or a Windows Calculator to convert commands into binary.";
        public const string RF_desc100 =
            "Transmit or receive signalas wirelessly using the 433 MHz radio frequency.";
        protected override void CreateDefaultConfig()
        {
            Config = new Oz433MhzTransceiverConfig();
        }

        /// <summary>
        /// Handles only "sendid_resp" and "onreceivedid" and returns true for them; every other
        /// command yields false.
        /// </summary>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            switch (d.Command)
            {
                // Readiness is signalled before the response is checked, so a response missing
                // "value" still counts as the device being ready.
                case "sendid_resp": CallOnDeviceReady(); SendID_Resp(d); return true;
                case "onreceivedid": OnReceiveMessage(d); return true;
            }
            return false;
        }

        [OzA_CommandName_Welcome("Welcome event from microcontroller")]
        [OzA_CommandInfo_Welcome("The welcome message is the first event the device sends\r\n" +
                                                            "                                                            to notify the computer about it's presence.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=welcome&id=i479ZY&type=Oz433MhzTransceiverController&pos=2&name=MyTransceiver&t=3")]
        [OzA_DeviceParameter_Welcome]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_Type("Oz433MhzTransceiverController")]
        [OzA_DeviceParameter_Pos]
        [OzA_DeviceParameter_Name("Any string<br/>e.g. MyTransceiver")]
        [OzA_DeviceParameter_T]
        public override bool OnWelcome(OzPDULineProtocol d)
        {
            // Only delegates to the base class; the override exists to carry the welcome-message
            // documentation attributes.
            return base.OnWelcome(d);
        }

        /// <summary>
        /// Queues a "sendid" PDU with the ID as its "value" parameter and attaches the delivery
        /// task when one is given; the default null is used for direct calls without an engine
        /// message.
        /// </summary>
        [OzA_CommandName("Send numberic ID command")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=sendid&value=55j71a6&t=0&id=i479ZY")]
        [OzA_DeviceParameter_C("sendid")]
        [OzA_DeviceParameter(Parameter = "value", Type = "String", Value = "ID can be max 7 character long", Functionality = "The ID of the RF device you would like to target.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendID(string id, OzMessageDeliveryTask task = null)
        {
            var d = new OzPDULineProtocol();
            d.Command = "sendid";
            d.Parameters.Add("value", id);
            // Carrying the task on the PDU keeps the originating engine message with the queued
            // command.
            d.Task = task;
            AppendToCommandQ(d);

            // The detection log records the send when it is queued, not when the device confirms
            // it.
            DetectionLogCache.Add(new OzDetectionLog("send: " + id));
        }

        [OzA_CommandName("Response")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=sendid_resp&value=55j71a6&id=i479ZY&t=3")]
        [OzA_DeviceParameter_C("sendid_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "String", Value = "ID can be max 7 character long", Functionality = "The ID of the RF device you would like to target.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void SendID_Resp(OzPDULineProtocol d)
        {
            // The response is only checked for its "value" parameter; no event is raised and
            // nothing is forwarded for a send confirmation.
            if (!d.Parameters.ContainsKey("value"))
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "433Mhz transceiver sent a 'sendid_resp' command without the mandatory parameter 'value'");
        }

        [OzA_CommandName("On Received ID event")]
        [OzA_CommandInfo("By sending this event it forwards any incoming message to OZEKI.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=onreceivedid&value=hello1223&id=i479ZY&t=5")]
        [OzA_DeviceParameter_C("onreceivedid", "Identifies the event.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "String", Value = "any", Functionality = "Incoming radio frequency data signals.")]
        [OzA_DeviceParameter_T]
        [OzA_DeviceParameter_ID]
        public void OnReceiveMessage(OzPDULineProtocol d)
        {
            // Example: c=onreceivedid&value=hello1223&id=i479ZY&t=5 raises OnMessageReceived with
            // "hello1223", logs "receive: hello1223" and forwards the text if messaging is
            // enabled.
            if (d.Parameters.ContainsKey("value"))
            {
                var message = d.Parameters["value"];
                CallOnMessageReceived(message);
                DetectionLogCache.Add(new OzDetectionLog("receive: " + message));
            }
            else
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.Error, "433Mhz transceiver sent a 'onreceivedid' event without the mandatory parameter 'value'");
            }
        }

        /// <summary>
        /// The only event this device exposes; send confirmations have no event here, unlike the
        /// 2.4 GHz driver.
        /// </summary>
        public event EventHandler<Oz433MhzMessageReceivedArgs> OnMessageReceived;

        private void CallOnMessageReceived(string message)
        {
            // Raise gets a callback that logs any exception it reports, then the text may go on to
            // the engine.
            OnMessageReceived.Raise(this, new Oz433MhzMessageReceivedArgs(message), exception =>
                OzLoggerAdvanced.LogException(OzHW.LogSource, exception, "Error occured during OnMessageReceived event."));

            // The event fires regardless, but the text reaches the engine only while
            // MessagingEnabled is true.
            if (MessagingEnabled)
                CallMessageEvent_OnMessageReceived(message);
        }

        public override OzGPC GetHelpGPC()
        {
            var p = new Oz433MhzTransceiver_Help();
            p.Device = this;
            p.Init();
            return p;
        }

        /// <summary>
        /// Tries the base handling first and stops there if it reports Enough; otherwise the text
        /// must pass the ID pattern in handle_Id, and anything that fails it yields Error without
        /// being sent.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (base.In(task) == OzProcResult.Enough) return OzProcResult.Enough;

            string messageToSend = task.Message.Text;

            if (handle_Id(messageToSend, task) == OzProcResult.Enough)
                return OzProcResult.Enough;

            return OzProcResult.Error;
        }

        void CallMessageEvent_OnMessageReceived(string message)
        {
            Out_ToEngine(message);
        }

        /// <summary>
        /// Returns Enough after queueing the ID for any text matching the pattern and Error
        /// otherwise; the whole text is sent, not just the matched part.
        /// </summary>
        OzProcResult handle_Id(string idToSend, OzMessageDeliveryTask task)
        {
            // The pattern needs two digits, an underscore, two digits, an underscore and at least
            // one digit; "01_40_90552354117" matches, while "1_40_9" fails for lack of a second
            // leading digit.
            System.Text.RegularExpressions.Regex rxId = new System.Text.RegularExpressions.Regex("[0-9][0-9]_[0-9][0-9]_[0-9][0-9]*");

            // Match searches anywhere in the string because the pattern has no anchors, so text
            // before or after a matching run does not prevent a match.
            if (!rxId.Match(idToSend).Success)
                return OzProcResult.Error;

            SendID(idToSend, task);
            return OzProcResult.Enough;

        }

        /// <summary>
        /// Returns null, so this device type provides no test panel.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return null;
        }
    }


}
